// Stand-in for the Vault version-control client libraries (VaultClientIntegrationLib,
// VaultClientNetLib, VaultClientOperationsLib, VaultLib) and for the Vault server they talk to.
// Only the members NamespaceVaultComfunction calls. The "server" is a folder on this machine, named
// by the environment variable VAULT_SERVER_FOLDER:
//   users.txt     one "user password" a line
//   history.txt   one check-in a line: repository, $/path, version, user, date (tab-separated)
//   checkouts.txt written here: repository, $/path, user, exclusive (tab-separated)
//   <repository>/ each subfolder is a repository holding the repository's folders and files
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using VaultClientIntegrationLib;
using VaultClientNetLib;
using VaultClientOperationsLib;
using VaultLib;

namespace VaultLib
{
    public class VaultRepositoryInfo
    {
        public int RepID;
        public string RepName;
    }

    public class VaultHistoryItem
    {
        public long Version;
        public string UserName;
        public VaultDateTime TxDate;
    }

    public struct VaultDateTime
    {
        DateTime value;

        public VaultDateTime(DateTime value)
        {
            this.value = value;
        }

        public DateTime GetDateTime()
        {
            return value;
        }
    }

    public enum DateSortOption
    {
        Ascending
    }

    public enum VaultEOL
    {
        Unix
    }
}

namespace VaultClientNetLib
{
    public class VaultConnection
    {
        public enum AccessLevelType
        {
            Client
        }

        public bool Connected;
        public string UserLogin;
        public string Password;
        public string URLBase;
    }
}

namespace VaultClientOperationsLib
{
    public class ClientInstance
    {
        public VaultConnection Connection = new VaultConnection();
        public VaultRepositoryInfo Repository;

        public int ActiveRepositoryID
        {
            get { return Repository == null ? 0 : Repository.RepID; }
        }

        /// <summary>
        /// The stand-in keeps no client cache
        /// </summary>
        public void Init(VaultConnection.AccessLevelType accessLevel, string cacheFolder)
        {
        }

        /// <summary>
        /// The server must be this machine, and the user and password a line of users.txt
        /// </summary>
        public void Login(string url, string user, string password)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Host != "localhost" && uri.Host != "127.0.0.1"))
                throw new Exception(string.Format("Unable to connect to {0}. No connection could be made to the server.", url));
            if (!File.ReadAllLines(Server.File("users.txt")).Any(line => line.Trim() == user + " " + password))
                throw new Exception("Login failed: invalid username or password.");
            Connection = new VaultConnection { Connected = true, UserLogin = user, Password = password, URLBase = url };
        }
    }

    public class VaultClientFolder
    {
        public string Name;
        public string FullPath;
        public List<VaultClientFolder> Folders = new List<VaultClientFolder>();
        public List<VaultClientFile> Files = new List<VaultClientFile>();
    }

    public class VaultClientFile
    {
        public string Name;
        public string FullPath;
        public long Version;
        public VaultDateTime TxDate;
    }

    public enum MergeType
    {
        Overwrite
    }

    public enum MakeWritableType
    {
        MakeAllWritable
    }

    public enum SetFileTimeType
    {
        None
    }

    public enum PerformDeletionsType
    {
        RemoveWorkingCopy
    }

    public class GetOptions
    {
        public MergeType Merge;
        public bool Recursive;
        public MakeWritableType MakeWritable;
        public SetFileTimeType SetFileTime;
        public PerformDeletionsType PerformDeletions;
        public VaultEOL OverrideEOL;
    }
}

namespace VaultClientIntegrationLib
{
    public class LoginOptions
    {
        public string User;
    }

    public class ClientConnection
    {
        public ClientInstance ClientInstance;
        public LoginOptions LoginOptions = new LoginOptions();
    }

    /// <summary>
    /// The commands, run on the session of the static client
    /// </summary>
    public static class ServerOperations
    {
        public static ClientConnection client = new ClientConnection();
        static Dictionary<string, string> workingFolders = new Dictionary<string, string>();

        static ClientInstance Session()
        {
            if (client.ClientInstance == null || !client.ClientInstance.Connection.Connected)
                throw new Exception("Not logged in to a Vault server.");
            return client.ClientInstance;
        }

        static VaultRepositoryInfo Repository()
        {
            VaultRepositoryInfo repository = Session().Repository;
            if (repository == null)
                throw new Exception("No repository is set.");
            return repository;
        }

        public static void Logout()
        {
            Session().Connection.Connected = false;
        }

        public static VaultRepositoryInfo[] ProcessCommandListRepositories()
        {
            Session();
            // Repository IDs here are positions in the ordinal sort of the folder names, starting
            // at 1, so adding a folder can renumber the others. A Vault server keeps an ID fixed
            // for each repository.
            return Directory.GetDirectories(Server.Folder).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal)
                .Select((name, i) => new VaultRepositoryInfo { RepID = i + 1, RepName = name }).ToArray();
        }

        public static void SetRepository(string name)
        {
            VaultRepositoryInfo repository = ProcessCommandListRepositories().FirstOrDefault(r => r.RepName == name);
            if (repository == null)
                throw new Exception(string.Format("Repository {0} does not exist.", name));
            client.ClientInstance.Repository = repository;
        }

        public static VaultClientFolder ProcessCommandListFolder(string path, bool recursive)
        {
            string local = Server.Local(Repository().RepName, path);
            if (!Directory.Exists(local))
                throw new Exception(string.Format("{0} does not exist.", path));
            string fullPath = path.TrimEnd('/');
            VaultClientFolder folder = new VaultClientFolder { Name = Path.GetFileName(local.TrimEnd('/')), FullPath = fullPath };
            foreach (string sub in Directory.GetDirectories(local).OrderBy(name => name, StringComparer.Ordinal))
                folder.Folders.Add(recursive ? ProcessCommandListFolder(fullPath + "/" + Path.GetFileName(sub), true)
                    : new VaultClientFolder { Name = Path.GetFileName(sub), FullPath = fullPath + "/" + Path.GetFileName(sub) });
            foreach (string file in Directory.GetFiles(local).OrderBy(name => name, StringComparer.Ordinal))
            {
                VaultClientFile item = new VaultClientFile { Name = Path.GetFileName(file), FullPath = fullPath + "/" + Path.GetFileName(file) };
                VaultHistoryItem newest = History(item.FullPath).LastOrDefault();
                item.Version = newest == null ? 0 : newest.Version;
                item.TxDate = newest == null ? new VaultDateTime(File.GetLastWriteTime(file)) : newest.TxDate;
                folder.Files.Add(item);
            }
            return folder;
        }

        /// <summary>
        /// The path's check-ins in the current repository, oldest first
        /// </summary>
        static List<VaultHistoryItem> History(string path)
        {
            string repository = Repository().RepName;
            return File.ReadAllLines(Server.File("history.txt")).Select(line => line.Split('\t')).Where(f => f.Length >= 5 && f[0] == repository && f[1] == path)
                .Select(f => new VaultHistoryItem { Version = long.Parse(f[2]), UserName = f[3], TxDate = new VaultDateTime(DateTime.Parse(f[4], CultureInfo.InvariantCulture)) })
                .OrderBy(h => h.Version).ToList();
        }

        public static VaultHistoryItem[] ProcessCommandHistory(string path, bool recursive, DateSortOption sortOption, string includeUsers, string excludeUsers,
            string includeActions, string excludeActions, string beginDate, string endDate, long beginVersion, long endVersion, int rowLimit)
        {
            // This stub applies only the version range and the row limit. It ignores the recursive
            // flag, the sort option and the user, action and date filters, all of which the Vault
            // library applies to the history query.
            return History(path).Where(h => h.Version >= beginVersion && h.Version <= endVersion).Take(rowLimit).ToArray();
        }

        public static void SetWorkingFolder(string repositoryPath, string localFolder, bool createFolder)
        {
            if (createFolder)
                Directory.CreateDirectory(localFolder);
            workingFolders[repositoryPath.TrimEnd('/')] = localFolder;
        }

        /// <summary>
        /// Records the check-outs of the user; with getLatest the files are copied, writable, into their working folders
        /// </summary>
        public static void ProcessCommandCheckout(string[] items, bool exclusive, bool getLatest, GetOptions options)
        {
            string repository = Repository().RepName;
            string user = Session().Connection.UserLogin;
            string checkouts = Server.File("checkouts.txt");
            foreach (string path in items)
            {
                string local = Server.Local(repository, path);
                if (!File.Exists(local))
                    throw new Exception(string.Format("{0} does not exist.", path));
                string[] holder = (File.Exists(checkouts) ? File.ReadAllLines(checkouts) : new string[0]).Select(line => line.Split('\t'))
                    .FirstOrDefault(f => f.Length >= 4 && f[0] == repository && f[1] == path && f[2] != user && f[3] == "exclusive");
                if (holder != null)
                    throw new Exception(string.Format("{0} is checked out exclusively by {1}.", path, holder[2]));
                File.AppendAllText(checkouts, string.Join("\t", repository, path, user, exclusive ? "exclusive" : "shared") + Environment.NewLine);
                if (!getLatest)
                    continue;
                string folder = null;
                for (string parent = path; folder == null && parent.Length > 0; parent = parent.Substring(0, Math.Max(parent.LastIndexOf('/'), 0)))
                    workingFolders.TryGetValue(parent, out folder);
                if (folder == null)
                    throw new Exception(string.Format("No working folder is set for {0}.", path));
                string target = Path.Combine(folder, Path.GetFileName(local));
                // The options argument is never read here, so the working copy is always
                // overwritten and made writable. The Vault library instead follows the merge,
                // writable, file-time and EOL settings in the GetOptions.
                File.Copy(local, target, true);
                File.SetAttributes(target, FileAttributes.Normal);
            }
        }
    }

    /// <summary>
    /// The folder that stands for the server
    /// </summary>
    static class Server
    {
        public static string Folder
        {
            get { return Environment.GetEnvironmentVariable("VAULT_SERVER_FOLDER") ?? "."; }
        }

        public static string File(string name)
        {
            return Path.Combine(Folder, name);
        }

        public static string Local(string repository, string path)
        {
            return Path.Combine(Folder, repository, path.TrimStart('$').TrimStart('/'));
        }
    }
}
