/*
 * Holds the remembered account as three static strings, which Load reads from and Save writes to
 * Config.dat in the working directory, one per line.
 */
using System.IO;
namespace AutoPass
{
    /// <summary>
    /// 记住的帐号密码，保存在 Config.dat
    /// </summary>
    public static class Config
    {
        public static string UserName;
        public static string UserPwd;
        public static string autonum;

        public static void Load()
        {
            // Throws if the file is missing; with fewer than three lines, the earlier fields are
            // already set when the index throws.
            string[] lines = File.ReadAllLines(@"Config.dat");
            UserName = lines[0];
            UserPwd = lines[1];
            autonum = lines[2];
        }

        public static void Save()
        {
            File.WriteAllLines(@"Config.dat", new string[] { UserName, UserPwd, autonum });
        }
    }
}
