/*
 * Describes a proxy connection with change notification and builds client proxy objects from it on
 * demand. ApiProxy and WebProxy are created on their first read and cached. The Login, Password,
 * Port, ProtocolType, Host and ProxyMode setters clear both caches, so the next read rebuilds them
 * from current values. When Host is empty both return null and nothing is cached.
 */
using CryptoExchange.Net.Objects;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Models.Connectivity;
using JalbeDex.ApplicationCore.Utilities;
using System.Net;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.Proxy;

public static class ProxyConfigurationModelDefaults
{
	/// <summary>
	/// A single shared instance created once; any change made through it is seen by every reader of
	/// Instance.
	/// </summary>
	public static ProxyConfigurationModel Instance { get; } = new()
	{
		Name = "PROXY",
		ProxyMode = ProxyMode.OnlyTrade,
	};
}

public class ProxyConfigurationModel : NotifyPropertyChangedBase
{
	public ProxyConfigurationModel()
	{
	}

	/// <summary>
	/// Copies the connection, credential and connectivity values and assigns the given guid;
	/// ProxyMode is not copied and keeps its default.
	/// </summary>
	public ProxyConfigurationModel(ProxyConfigurationModel proxyConfigurationModel, System.Guid guid)
	{
		Name = proxyConfigurationModel.Name;
		Host = proxyConfigurationModel.Host;
		Port = proxyConfigurationModel.Port;
		ProtocolType = proxyConfigurationModel.ProtocolType;
		Login = proxyConfigurationModel.Login;
		Password = proxyConfigurationModel.Password;
		ConnectivityEntity = proxyConfigurationModel.ConnectivityEntity;
		Guid = guid;
	}

	public System.Guid? Guid { get; set; }

	/// <summary>
	/// Excluded from both System.Text.Json and Newtonsoft serialization; Host h with Port 1080
	/// displays as h:1080.
	/// </summary>
	[JsonIgnore]
	[Newtonsoft.Json.JsonIgnore]
	public string DisplayHost => $"{Host}:{Port}";

	[JsonIgnore]
	[Newtonsoft.Json.JsonIgnore]
	public ConnectivityEntity ConnectivityEntity { get; set; } = ConnectivityEntity.CreateDefault();

	public string Name
	{
		get;
		set => SetProperty(ref field, value);
	} = string.Empty;

	public string Login
	{
		get;
		set => SetProperty(ref field, value, OnLoginDataChanged);
	} = string.Empty;

	public string Password
	{
		get;
		set => SetProperty(ref field, value, OnLoginDataChanged);
	} = string.Empty;

	public int Port
	{
		get;
		set => SetProperty(ref field, value, OnConnectionDataChanged);
	} = 1080;

	public ProtocolType ProtocolType
	{
		get => GetProperty<ProtocolType>(ref field);
		set => SetProperty(ref field, value, OnConnectionDataChanged);
	}

	public string Host
	{
		get;
		set => SetProperty(ref field, value, OnConnectionDataChanged);
	} = string.Empty;

	public ProxyMode ProxyMode
	{
		get => GetProperty<ProxyMode>(ref field);
		set => SetProperty(ref field, value, OnConnectionDataChanged);
	}

	public ApiProxy? ApiProxy
	{
		get
		{
			if (field is not null)
				return field;

			// The lower-cased ProtocolType name becomes the URL scheme, and the port is passed
			// separately; an empty Login or Password is passed as null.
			return string.IsNullOrEmpty(Host)
				? null
				: (field = new ApiProxy($"{ProtocolType.ToString().ToLower()}://{Host}", Port,
					Login != string.Empty ? Login : null, Password != string.Empty ? Password : null));
		}
		// The private setter exists only so the change callbacks can clear the cache.
		private set;
	}

	public WebProxy? WebProxy
	{
		get
		{
			if (field is not null)
				return field;

			// Here the port is part of the Uri; local addresses are not bypassed, there is no
			// bypass list, and a NetworkCredential is always attached, with null parts for an
			// empty Login or Password.
			return string.IsNullOrEmpty(Host)
				? null
				: (field = new WebProxy(new Uri($"{ProtocolType.ToString().ToLower()}://{Host}:{Port}"), false, null,
					new NetworkCredential(Login != string.Empty ? Login : null,
						Password != string.Empty ? Password : null)));
		}
		private set;
	}

	private void OnLoginDataChanged()
	{
		ApiProxy = null;
		WebProxy = null;
	}

	private void OnConnectionDataChanged()
	{
		ApiProxy = null;
		WebProxy = null;
	}
}
