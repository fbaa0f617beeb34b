namespace JalbeDex.DataAccessLayer;

// Routes of the product's own server. Each is relative to the base address of the HttpClient that sends it
// (DomainManager's current address plus the client's path segment), so the host comes only from ProductServerSetting.

/// <summary>Cerberus routes (client segment "lcs/") and their texts.</summary>
public static class StaticStrings
{
    public const string CerberusAddCerberusLevel = "Cerberus/AddCerberusLevel";
    public const string CerberusRemoveCerberusLevel = "Cerberus/RemoveCerberusLevel";
    public const string CerberusRemoveAllCerberus = "Cerberus/RemoveAllCerberus";
    public const string CerberusAllLevels = "Cerberus/AllLevels";
    public const string CerberusConnectAccounts = "Cerberus/ConnectAccounts";
    public const string CerberusGetStatus = "Cerberus/GetStatus";
    public const string CerberusApplicationJson = "application/json";
    public const string CerberusInternalServerError = "Cerberus server error";
}

/// <summary>Authentication routes (client segment "as/").</summary>
public static class APIConstants
{
    public static class Authentication
    {
        public const string Login = "Authentication/Login";
        public const string Refresh = "Authentication/Refresh";
        public const string Register = "Authentication/Register";
        public const string VerifyUser = "Authentication/VerifyUser";
        public const string SendRestoreCode = "Authentication/SendRestoreCode";
        public const string VerifyRestoreCode = "Authentication/VerifyRestoreCode";
        public const string ResendRegistrationEmail = "Authentication/ResendRegistrationEmail";
        public const string ChangePassword = "Authentication/ChangePassword";
    }
}

/// <summary>Profile routes (client segment "ps/").</summary>
public static class OurRequestsApiEndpoints
{
    public static class CryptoServiceController
    {
        public const string GetProfiles = "CryptoService/GetProfiles";
    }

    public static class AccountsController
    {
        public const string GetCurrentUserProfile = "Accounts/GetCurrentUserProfile";
        public const string EditUserProfile = "Accounts/EditUserProfile";
        public const string DeletedUserProfilePicture = "Accounts/DeleteUserProfilePicture";
    }
}

/// <summary>Configuration sync routes (client "AppConfigurationManager", segment "cs/").</summary>
public static class RuntimeURLs
{
    public const string RemoteServerContentType = "application/json";
    public const string RemoteServerClientConfigurationGetAddress = "Configuration/Get";
    public const string RemoteServerClientConfigurationPostAddress = "Configuration/Post";
    public const string RemoteServerClientLoadConfigurationPostAddress = "Configuration/Load";
    public const string RemoteServerForceSaveConfigurationPostAddress = "Configuration/ForceSave";
}
