/*
 * Keeps a device GUID across runs in DeviceID.txt under the current working directory, reusing the
 * file's first line when it parses and otherwise generating and saving a new one.
 */
namespace JalbeDex.DataAccessLayer.Services.ConfigurationServices;

public class DeviceControlService
{
    private static string GetPath() =>
        Path.Join(Environment.CurrentDirectory, "DeviceID.txt");

    public Guid DeviceId { get; init; }

    public DeviceControlService()
    {
        var path = GetPath();
        if (!File.Exists(path))
        {
            DeviceId = CreateGuid(path);
        }
        else
        {
            string? deviceIdString;
            using (var reader = File.OpenText(path))
            {
                deviceIdString = reader.ReadLine();
            }

            // An empty file makes ReadLine return null, which TryParse rejects, so the file is
            // overwritten just like a malformed one.
            if (Guid.TryParse(deviceIdString, out var deviceId))
            {
                DeviceId = deviceId;
            }
            else
            {
                DeviceId = CreateGuid(path);
            }
        }
    }

    private static Guid CreateGuid(string path)
    {
        using var w = File.CreateText(path);
        var result = Guid.NewGuid();
        w.WriteLine(result.ToString());
        return result;
    }
}
