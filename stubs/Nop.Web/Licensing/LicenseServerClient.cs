// Stand-in for the plug-in's licence server, which can't be had here: it refuses every serial number. Not the real server.
namespace LicenseServer;

public static class LicenseServerClient
{
    public static Task<bool> VerifySerialNumberAsync(string serialNumber, string systemName) => Task.FromResult(false);
}
