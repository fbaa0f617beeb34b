/*
 * Holds the selected time zone and its cached UTC offset, and saves or loads it as a single option
 * through DTOs. A change of zone raises TimeZoneChanged each time, but raises
 * ConfigurationAreaChanged only while events are enabled. Events start disabled until
 * InitConfigurationAreaChanged is called. Load and Reset turn them off while applying a value and
 * back on afterwards.
 */
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Save;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using System;
namespace JalbeDex.ApplicationCore.Configurations.TimeZone
{
    public class TimeConfiguration : ITimeConfigurationSavable
    {
        private TimeZoneInfo _timeZone = TimeZoneInfo.Utc;
        private long _utcTimeZoneOffset;
        private readonly SavableConfigurationType ConfigurationType = SavableConfigurationType.Time;
        private bool _areEventsEnabled;

        public TimeZoneInfo TimeZone
        {
            get => _timeZone;
            set
            {
                // The == check makes assigning the current zone a no-op, with no offset
                // recalculation and no events.
                if (_timeZone == value) return;

                var prev = _timeZone;
                _timeZone = value;
                // The offset is recomputed on every zone change, and its setter is private, so it
                // stays in step with the zone.
                UtcTimeZoneOffset = ExchangeUtils.GetUtcOffsetMs(value);
                TimeZoneChanged?.Invoke(new TimeZoneChangedParams(prev, value));
                NotifyConfigurationAreaChanged();
            }
        }
        public long UtcTimeZoneOffset
        {
            get => _utcTimeZoneOffset;
            private set => _utcTimeZoneOffset = value;
        }
        public event Action<TimeZoneChangedParams> TimeZoneChanged;
        public SavableConfigurationType ConfigurationAreaType => ConfigurationType;
        public event EventHandler<SavableConfigurationType> ConfigurationAreaChanged;
        public void InitConfigurationAreaChanged()
        {
            _areEventsEnabled = true;
        }
        private void NotifyConfigurationAreaChanged()
        {
            if (_areEventsEnabled)
            {
                ConfigurationAreaChanged?.Invoke(this, ConfigurationAreaType);
            }
        }
        public void Load(TimeConfigurationDTO dto)
        {
            // A null DTO or missing options leave both the zone and the event flag unchanged.
            if (dto?.TimeOptions == null) return;

            // Only ConfigurationAreaChanged is muted here; TimeZoneChanged still fires if the
            // loaded zone differs.
            _areEventsEnabled = false;

            var options = ConfigurationOptionsMapper.OptionsToDictionary(dto.TimeOptions);

            var timeZoneId = ConfigurationOptionsMapper.GetTypedValue<string>(TimeZone.Id, OptionType.TimeTimeZone, options);
            try 
            { 
                // An unknown or invalid id makes FindSystemTimeZoneById throw, and the catch then
                // falls back to UTC.
                TimeZone = TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
            }
            catch (Exception)
            {
                TimeZone = TimeZoneInfo.Utc;
            }
            _areEventsEnabled = true;
        }
        public TimeConfigurationDTO Save()
        {
            var dto = new TimeConfigurationDTO()
            {
                TimeOptions =
                [
                    ConfigurationOptionsMapper.CreateOption(TimeZone.Id, OptionType.TimeTimeZone),
                ],
            };
            return dto;
        }
        public void Reset()
        {
            _areEventsEnabled = false;
            // Events end up enabled, as after Load, even if InitConfigurationAreaChanged was never
            // called.
            TimeZone = TimeZoneInfo.Utc;
            _areEventsEnabled = true;
        }
    }
}
