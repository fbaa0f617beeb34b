/*
 * Turns a proxy configuration into an immutable key of protocol, host, port, login and password,
 * so identical settings compare and hash equal. From maps a null configuration, or one with a
 * blank host, to None. Otherwise it trims the host and replaces null credentials with empty
 * strings, so null-versus-empty differences do not produce separate keys.
 */
using System;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Proxy;

#nullable disable

namespace JalbeDex.ApplicationCore.Primitives.Records
{
    public readonly record struct ProxyKey : IEquatable<ProxyKey>
    {
        public ProxyKey(ProtocolType ProtocolType, string Host, int Port, string Login, string Password)
        {
            this.ProtocolType = ProtocolType;
            this.Host = Host;
            this.Port = Port;
            this.Login = Login;
            this.Password = Password;
        }

        public ProtocolType ProtocolType { get; init; }
        public string Host { get; init; }
        public int Port { get; init; }
        public string Login { get; init; }
        public string Password { get; init; }

        /// <summary>
        /// A new value is built on each read, but value equality makes every None equal to every
        /// other None.
        /// </summary>
        public static ProxyKey None =>
            new(ProtocolType.HTTP, string.Empty, 0, string.Empty, string.Empty);

        public static ProxyKey From(ProxyConfigurationModel cfg)
        {
            if (cfg == null) return None;
            // A blank host returns None whatever the port or credentials are, so all such
            // configurations share one key.
            if (string.IsNullOrWhiteSpace(cfg.Host)) return None;

            // Only Host is trimmed; Login and Password keep any surrounding whitespace, so logins
            // differing only by spaces stay distinct keys.
            return new ProxyKey(
                cfg.ProtocolType,
                cfg.Host.Trim(),
                cfg.Port,
                cfg.Login ?? string.Empty,
                cfg.Password ?? string.Empty
            );
        }

        public void Deconstruct(out ProtocolType ProtocolType, out string Host, out int Port, out string Login, out string Password)
        {
            ProtocolType = this.ProtocolType;
            Host = this.Host;
            Port = this.Port;
            Login = this.Login;
            Password = this.Password;
        }
    }
}
