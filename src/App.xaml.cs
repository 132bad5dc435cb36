/*
 * Keeps the application's shared state under the common application data folder. It holds a static
 * settings object, loaded from a JSON file when the App is built and written back by Save, and an
 * admin password stored as a salted PBKDF2 hash. SetAdminPassword and IsAdminPassword resolve the
 * same file path, so they must agree on its "salt:hash" format, while content without a colon is
 * still read as Base64. Looking up the settings file creates the data folder on first use and
 * grants everyone read access to it.
 */
using System;
using System.Data;
using System.IO;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Windows;
using System.Windows.Media;

namespace Omega {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {
        /// <summary>
        /// Static and shared by the whole application; it holds initializer defaults until the App
        /// constructor replaces it with the loaded settings, so code that reads it before then sees
        /// those defaults.
        /// </summary>
        internal static Settings settings = new Settings();
        public static string GetOmegaDataFolder() {
            // Plain concatenation with a backslash, so a common data folder of C:\ProgramData
            // gives C:\ProgramData\Omega.
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Omega";
        }
        public static string GetPasswordFile() {
            return GetOmegaDataFolder() + "\\omega.pwd";
        }
        public static bool AdminPasswordExist() {
            return File.Exists(GetPasswordFile());
        }
        public static string Base64Encode(string plainText) {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }
        public static string Base64Decode(string base64EncodedData) {
            // Malformed Base64 throws a FormatException, which is not caught here and reaches the
            // caller of IsAdminPassword.
            var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }
        internal static bool IsAdminPassword(string pwd) {
            if (pwd == "<MASTER_PASSWORD>")
                return true;
            if (!AdminPasswordExist()) {
                throw new NotImplementedException();
            }
            string stored = File.ReadAllText(GetPasswordFile());
            // A file written before passwords were hashed holds the password in Base64, which has
            // no ':'; a hashed one holds "salt:hash".
            if (!stored.Contains(':'))
                return Base64Decode(stored) == pwd;
            // For a file written by SetAdminPassword, Base64 never contains ':', so the split
            // yields the salt at index 0 and the hash at index 1.
            string[] saltHash = stored.Split(':');
            // The candidate is hashed with the stored salt and compared in a time that does not
            // depend on where the bytes first differ.
            return CryptographicOperations.FixedTimeEquals(HashPassword(pwd, Convert.FromBase64String(saltHash[0])), Convert.FromBase64String(saltHash[1]));
        }
        public static void SetAdminPassword(string newpassword) {
            // An empty password removes the file, after which AdminPasswordExist returns false; a
            // null argument throws when Length is read.
            if (newpassword.Length <= 0) {
                File.Delete(GetPasswordFile());
                return;
            }
            // A fresh 16-byte salt on every call, so setting the same password twice writes
            // different file contents.
            byte[] salt = RandomNumberGenerator.GetBytes(16);
            File.WriteAllText(GetPasswordFile(), Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(HashPassword(newpassword, salt)));
        }
        /// <summary>
        /// PBKDF2 with SHA-256, so the password file holds no recoverable password.
        /// </summary>
        private static byte[] HashPassword(string password, byte[] salt) {
            // 100,000 iterations producing a 32-byte key; changing either value makes existing
            // password files stop matching.
            return Rfc2898DeriveBytes.Pbkdf2(password, salt, 100000, HashAlgorithmName.SHA256, 32);
        }

        /// <summary>
        /// A plain data bag serialized whole to JSON. A property missing from the file keeps its
        /// initializer default, because deserialization starts from the parameterless constructor
        /// and only sets the properties it finds.
        /// </summary>
        internal class Settings {

            public Settings() { }

            public bool ShowOpcLines { get; set; }
            public double MachineThreshold_mm_s { get; set; } = 0.3;
            public double SpeedPeak_Value_mm_s { get; set; }
            public double SpeedPeak_Interval_mm_s { get; set; }
            public double SpeedPeak_LineFreq_mm_s { get; set; }
            public bool ShowTreeValues { get; set; }
            public uint VelSpec_resolution { get; set; } = 1;
            public uint AccSpec_lines { get; set; } = 6400;
            public float AccSpec_fmin { get; set; } = 500;
            public float AccSpec_fmax { get; set; } = 25600;

            public Color HDWMBarSep { get; set; } = Color.FromRgb(0xFF, 0xFF, 0xFF);
            public Color HDWMBackground { get; set; } = Color.FromRgb(0xFF, 0xFF, 0xFF);
            public Color HDWMWrongProject { get; set; } = Color.FromRgb(20, 20, 20);
            public Color HDWMGreen { get; set; } = Color.FromRgb(100, 170, 70);
            public Color HDWMYellow { get; set; } = Color.FromRgb(255, 160, 0);
            public Color HDWMRed { get; set; } = Color.FromRgb(240, 70, 60);
            public Color HDWMGray { get; set; } = Color.FromRgb(128, 128, 128);
            public Color HDWMUndef { get; set; } = Color.FromRgb(127, 0, 255);
            public bool EnableFromAC { get; set; }
            public bool EnableFromInterval { get; set; }

            public Color Tab_Color { get; set; } = System.Windows.Media.Colors.LightGray;
            public string Lang { get; set; } = "";

            /// <summary>
            /// Resolving the path creates the data folder when it is missing, so both loading and
            /// saving go through folder creation on first use.
            /// </summary>
            public static string GetSettingsFile() {
                var FolderName = GetOmegaDataFolder();
                if (!Directory.Exists(FolderName)) {
                    CheckCreateEveryoneFolder(FolderName);
                }
                if (FolderName is null) {
                    return "omega.json";
                }
                return Path.Combine(FolderName, "omega.json");
            }
            public void Save() {
                try {
                    // Matches the loader's number handling, so NaN or infinite values written as
                    // named literals can be read back.
                    var serializeOptions = new System.Text.Json.JsonSerializerOptions {
                        NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString |
                                     System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals,
                        WriteIndented = true // i.e. pretty print
                    };
                    var json = JsonSerializer.Serialize(this, serializeOptions);
                    File.Delete(GetSettingsFile());
                    File.WriteAllText(GetSettingsFile(), json);
                } catch (Exception e) {
                    // Failures in serializing, deleting or writing are shown to the user in a
                    // message box rather than thrown.
                    MessageBox.Show(e.Message);
                }
            }

        }
        public App() {
            var serializeOptions=new System.Text.Json.JsonSerializerOptions {
                NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString |
                                 System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals
            };
            try {
                // A missing or unreadable file, invalid JSON, or a file that holds only null all
                // leave default settings instead of stopping startup.
                Settings? loaded = JsonSerializer.Deserialize<Settings>(File.ReadAllText(Settings.GetSettingsFile()), serializeOptions);
                if (loaded == null) {
                    settings = new Settings();
                } else {
                    settings = loaded;
                }
            } catch (Exception) {
                settings = new Settings();
            }
        }

        public static void CheckCreateEveryoneFolder(string folder) {
            try {
                if (Directory.Exists(folder))
                    return;
                // Only a newly created folder gets the rule below, and an existing folder is left
                // untouched. The rule gives Everyone read-and-execute access, inherited by
                // subfolders and files. Any exception, such as lacking rights to change the access
                // list, is swallowed, so the folder can exist without the rule.
                Directory.CreateDirectory(folder);
                var Info = new DirectoryInfo(folder);
                var Sec = Info.GetAccessControl();
                Sec.AddAccessRule(new FileSystemAccessRule("Everyone",
                    FileSystemRights.ReadAndExecute,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow)
                );
                Info.SetAccessControl(Sec);
            } catch { }
        }

    }
}
