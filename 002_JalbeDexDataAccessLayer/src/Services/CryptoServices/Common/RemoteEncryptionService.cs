using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Initialization;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Services.Save;
using JalbeDex.DataAccessLayer.Services.ConfigurationServices;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Common;

/// <summary>
/// Holds the AES key shared with the server per device ID. It is set by a successful decrypt or by
/// a successful key post.
/// </summary>
public class RemoteEncryptionService : InitializableService
{
  private readonly AppConfiguration appConfiguration;
  private readonly IConfigurationServiceProvider configurationServiceProvider;
  private readonly DeviceControlService deviceControlService;
  private readonly HttpClient httpClient;
  private readonly ILogger<RemoteEncryptionService> logger;

  private Aes aes;

  public RemoteEncryptionService(AppConfiguration appConfiguration,
    IConfigurationServiceProvider configurationServiceProvider, DeviceControlService deviceControlService,
    HttpClient httpClient, ILogger<RemoteEncryptionService> logger)
  {
    this.appConfiguration = appConfiguration;
    this.configurationServiceProvider = configurationServiceProvider;
    this.deviceControlService = deviceControlService;
    this.httpClient = httpClient;
    this.logger = logger;
  }

  /// <summary>
  /// Decrypts a Base64 ciphertext string and deserializes it into the specified type using AES decryption.
  /// </summary>
  /// <param name="ciphertext">The Base64-encoded encrypted string to decrypt.</param>
  /// <typeparam name="T">The type to deserialize the decrypted JSON into.</typeparam>
  /// <returns>The deserialized object of type T, or <c>null</c> if the content is empty, the device is not initialized, or an error occurs.</returns>
  public async Task<T?> DecryptAsync<T>(string ciphertext) where T : class
  {
    try
    {
      // This local instance shadows the field, so a failed fetch or decrypt leaves any established
      // key untouched.
      var aes = Aes.Create();

      logger.LogInformation("RemoteEncryptionService: Retrieving encryption key from server.");

      var decryptionKey =
        await httpClient.GetFromJsonAsync<AesEncryptionModel>($"Security/GetKey?Id={deviceControlService.DeviceId}");

      logger.LogInformation("RemoteEncryptionService: Retrieved encryption key from server.");

      if (decryptionKey is null || string.IsNullOrEmpty(decryptionKey.Key) ||
          string.IsNullOrEmpty(decryptionKey.InitializationVector))
      {
        return null;
      }

      var keyBytes = Convert.FromBase64String(decryptionKey.Key);
      var ivBytes = Convert.FromBase64String(decryptionKey.InitializationVector);

      logger.LogInformation("RemoteEncryptionService: Set AES key and initialization vector for decryption.");

      aes.Key = keyBytes;
      aes.IV = ivBytes;

      // Malformed Base64 or a wrong key or IV throws here or while reading, and the catch below
      // turns that into null.
      var cipherBytes = Convert.FromBase64String(ciphertext);

      using var cipherStream = new MemoryStream(cipherBytes);
      await using var cryptoStream = new CryptoStream(cipherStream, aes.CreateDecryptor(), CryptoStreamMode.Read);
      using var reader = new StreamReader(cryptoStream);

      logger.LogInformation("RemoteEncryptionService: Read decrypted stream.");

      var jsonData = await reader.ReadToEndAsync();

      logger.LogInformation("RemoteEncryptionService: Deserialized decrypted JSON.");

      var result = JsonSerializer.Deserialize<T>(jsonData);

      logger.LogInformation("RemoteEncryptionService: Deserialized JSON.");

      if (result is not null)
      {
        // The fetched key becomes the shared key only when the payload decrypts and deserializes
        // to a non-null value. Later EncryptAsync calls then reuse the server's key instead of
        // generating and posting a new one.
        this.aes = aes;
      }

      return result;
    }
    catch (Exception e)
    {
      logger.LogError("RemoteEncryptionService: {Error}", e);

      return null;
    }
  }

  protected override async Task InitializeService(CancellationToken ct = default)
  {
    var importedConfiguration = configurationServiceProvider
      .Load(out _, out _);

    var localConfiguration = importedConfiguration.LocalConfiguration;

    var encryptedCredentials = localConfiguration.ExchangeCredentials?.EncryptedCredentials;

    // Credentials are decrypted before anything is encrypted, so a stored server key can be
    // adopted instead of replaced.
    if (encryptedCredentials is not null)
    {
      var credentialsMessage = await DecryptAsync<ExchangeCredentials>(encryptedCredentials);

      if (credentialsMessage is not null)
      {
        appConfiguration.CredentialsConfiguration.Load(credentialsMessage);
      }
    }

    // Availability settings load whether or not credential decryption succeeded.
    if (localConfiguration?.AvailabilityConfiguration is not null)
    {
      appConfiguration.AvailabilityConfiguration.Load(localConfiguration.AvailabilityConfiguration);
    }
  }

  /// <summary>
  /// Generates a new AES key and initialization vector when requested or when none exists yet, sends them to the remote server, stores the AES instance on success, and serializes then encrypts the provided data into a Base64-encoded string.
  /// </summary>
  /// <param name="data">The object to serialize and encrypt.</param>
  /// <param name="forceNewKey">Whether a new key is generated even if one is already established.</param>
  /// <typeparam name="T">The type of the object to encrypt. Must be a non-null type.</typeparam>
  /// <returns>A Base64-encoded string of the encrypted serialized data, or an empty string if the encryption key could not be established or an error occurs.</returns>
  public async Task<string> EncryptAsync<T>(T data, bool forceNewKey = false) where T : class
  {
    try
    {
      // A key established by a successful DecryptAsync counts as existing here, so no new key is
      // sent unless forced.
      if (forceNewKey || this.aes is null)
      {
        // Generate the key and initialization vector for encryption
        var aes = Aes.Create();
        // Setting the size before GenerateKey gives a 32-byte key. The IV stays at the 16-byte AES
        // block size.
        aes.KeySize = 256;
        aes.GenerateKey();
        aes.GenerateIV();

        logger.LogInformation("RemoteEncryptionService: Sending encryption key to server.");

        // Send the encryption key to the server
        var keyResponse = await httpClient.PostAsJsonAsync("Security/SetKey",
          new AesEncryptionModel
          {
            Key = Convert.ToBase64String(aes.Key), InitializationVector = Convert.ToBase64String(aes.IV),
            DeviceId = deviceControlService.DeviceId
          });

        logger.LogInformation("RemoteEncryptionService: Sent encryption key to server: {Code}",
          keyResponse.StatusCode);

        // If the post fails while forcing, the previous key stays in use. If there was none, the
        // check below returns an empty string.
        if (keyResponse.IsSuccessStatusCode)
        {
          this.aes = aes;
        }
      }

      if (this.aes is null)
      {
        return string.Empty;
      }

      // Encrypt the data
      using var memoryStream = new MemoryStream();

      await using var cryptoStream =
        new CryptoStream(memoryStream, this.aes.CreateEncryptor(this.aes.Key, this.aes.IV), CryptoStreamMode.Write);
      await using var writer = new StreamWriter(cryptoStream);

      logger.LogInformation("RemoteEncryptionService: Write encrypted stream.");

      var jsonData = JsonSerializer.Serialize(data);

      logger.LogInformation("RemoteEncryptionService: Serialized encrypted JSON.");

      await writer.WriteAsync(jsonData);

      logger.LogInformation("RemoteEncryptionService: Written encrypted JSON.");
      // Flush the writer, then write the final padded block before reading the buffer. The usings
      // dispose only after ToArray has run, so without this the last block would be missing from
      // the output.
      await writer.FlushAsync();
      await cryptoStream.FlushFinalBlockAsync();

      logger.LogInformation("RemoteEncryptionService: Flushed.");

      return Convert.ToBase64String(memoryStream.ToArray());
    }

    catch (Exception ex)
    {
      logger.LogError("RemoteEncryptionService: {Error}", ex);

      return string.Empty;
    }
  }
}
