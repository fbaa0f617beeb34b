using JalbeDex.ApplicationCore.Localization.Services;
using JalbeDex.ApplicationCore.Utilities;
using System;
using System.Reflection;

namespace JalbeDex.ApplicationCore.Localization.Notifications
{
	/// <summary>
	/// Property changed notification localization aware class
	/// </summary>
	public class DynamicLocalizedNotifyPropertyChangedBase : NotifyPropertyChangedBase
	{
		protected DynamicLocalizedNotifyPropertyChangedBase()
		{
			// Subscribes through a weak reference so the static localizer never keeps a view model
			// alive.
			WeakLocalizationListener.Attach(this);
		}
	}

	public static class WeakLocalizationListener
	{
		public static void Attach(NotifyPropertyChangedBase target)
		{
			AttachAndGetHandler(target);
		}

		/// <summary>
		/// Returns the handler so a caller can unsubscribe it explicitly instead of waiting for the
		/// target to be collected.
		/// </summary>
		public static Action AttachAndGetHandler(NotifyPropertyChangedBase target)
		{
			var reference = new WeakReference<NotifyPropertyChangedBase>(target);
			Action? handler = null;

			// The handler refers to itself so that, once the target has been collected, it can
			// remove itself on the next language change.
			handler = () =>
			{
				if (!reference.TryGetTarget(out var instance))
				{
					if (handler != null)
						L.Instance.LocalizationChanged -= handler;
					return;
				}

				NotifyLocalizedProperties(instance);
			};

			L.Instance.LocalizationChanged += handler;
			return handler;
		}

		/// <summary>
		/// Uses the same filter as the localizer: string getters marked with
		/// LocalizedPropertyAttribute, declared on the property itself.
		/// </summary>
		private static void NotifyLocalizedProperties(NotifyPropertyChangedBase instance)
		{
			var properties = instance.GetType().GetProperties();

			foreach (PropertyInfo p in properties)
			{
				if (p.GetMethod?.ReturnParameter.ParameterType != typeof(string)) // If the getter isn't exist or the return value isn't a string, skip it
				{
					continue;
				}

				if (p.GetCustomAttribute(typeof(LocalizedPropertyAttribute), false) is not LocalizedPropertyAttribute) // If the property is bound to localization, otherwise skip it
				{
					continue;
				}

				// Notify if the property is changed
				instance.NotifyPropertyChanged(p.Name);
			}
		}
	}
}
