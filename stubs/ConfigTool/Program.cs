// ConfigTool: encrypts or decrypts src/Resources/Configuration/config.encrypted with the game's own
// AdvancedEncryptionModule and the key that ConfigManager decrypts it with.
//   dotnet run --project stubs/ConfigTool -- decrypt src/Resources/Configuration/config.encrypted out.json
//   dotnet run --project stubs/ConfigTool -- encrypt in.json src/Resources/Configuration/config.encrypted
using System;
using System.IO;
using System.Text;
using Alvario.Modules.AdvancedEncryption;

internal static class Program
{
    // Mirrors GameManager.SecretKey: GameManager's Secret with every '#' removed.
    private static readonly string SecretKey = "YOUR_SAVEGAME_SECRET_KEY".Replace("#", string.Empty);

    private static int Main(string[] args)
    {
        if (args.Length != 3 || (args[0] != "encrypt" && args[0] != "decrypt"))
        {
            Console.Error.WriteLine("usage: ConfigTool encrypt|decrypt INPUT OUTPUT");
            return 2;
        }

        var cryptor = new AdvancedEncryptionModule(SecretKey, AdvancedEncryptionModule.Cryptors.AES);
        // The text goes through as it is, byte for byte, so a decrypted file matches its source.
        string input = Encoding.UTF8.GetString(File.ReadAllBytes(args[1]));
        string output = args[0] == "encrypt"
            ? cryptor.EncryptString(input, SecretKey, true)
            : cryptor.DecryptString(input, SecretKey, true);
        File.WriteAllBytes(args[2], Encoding.UTF8.GetBytes(output));
        return 0;
    }
}
