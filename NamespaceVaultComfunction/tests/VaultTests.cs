/*
 * Exercises the library through its COM interface, against a server folder that each test builds
 * under the temporary directory. That folder holds user accounts in users.txt, a check-in history
 * in history.txt and one directory per repository. The constructor publishes the folder in the
 * VAULT_SERVER_FOLDER environment variable, and several tests read the static
 * ServerOperations.client session directly. Because of that shared state, the assembly attribute
 * stops tests from running in parallel. xUnit makes a new instance for each test, so each test
 * gets a fresh folder, and Dispose logs out and deletes it.
 */
using System;
using System.IO;
using VaultClientIntegrationLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NamespaceVaultComfunction.Tests
{
    /// <summary>
    /// The library through its COM interface, on a temporary server folder with the repositories
    /// Alpha ($/456 holding a.txt, dt123.pdf and the folder sub) and Beta
    /// </summary>
    public class VaultTests : IDisposable
    {
        const string Url = "http://localhost/VaultService";
        /// <summary>
        /// A fixed path, not under the temporary folder; the check-out test creates it, expects the
        /// checked-out files there and deletes it afterwards.
        /// </summary>
        const string WorkingFolder = @"F:\vaultCheckout\123";
        /// <summary>
        /// A new random folder for each test instance, so no test sees another's files.
        /// </summary>
        readonly string server = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly InterfaceManagedVaultCommonFunction vault = new ImplManagedVaultCommonFunctionClass();

        public VaultTests()
        {
            Directory.CreateDirectory(Path.Combine(server, "Alpha/456/sub"));
            Directory.CreateDirectory(Path.Combine(server, "Beta"));
            File.WriteAllText(Path.Combine(server, "Alpha/456/a.txt"), "a");
            File.WriteAllText(Path.Combine(server, "Alpha/456/dt123.pdf"), "drawing");
            // One account per line, a user name and its password separated by a space.
            File.WriteAllText(Path.Combine(server, "users.txt"), "admin admin123\nbob bob123\n");
            // Tab-separated repository, path, version, user and time; dt123.pdf has two versions,
            // the later by admin, and a.txt has one.
            File.WriteAllText(Path.Combine(server, "history.txt"), "Alpha\t$/456/dt123.pdf\t1\tbob\t2026-01-05 10:00:00\n"
                + "Alpha\t$/456/dt123.pdf\t2\tadmin\t2026-02-11 16:30:00\nAlpha\t$/456/a.txt\t1\tadmin\t2026-01-07 09:15:00\n");
            Environment.SetEnvironmentVariable("VAULT_SERVER_FOLDER", server);
        }

        public void Dispose()
        {
            // Logs out first so no session carries into the next test; the result is ignored
            // because a test may already have logged out.
            vault.Logout();
            Directory.Delete(server, true);
        }

        [Fact]
        public void LoginReportsFailuresAndReusesTheSameSession()
        {
            // With no session, logout gives this message rather than an empty string.
            Assert.Equal("Do not need logout.", vault.Logout());
            Assert.Contains("invalid username or password", vault.Login(Url, "admin", "wrong"));
            Assert.Contains("Unable to connect", vault.Login("http://vault.example.com", "admin", "admin123"));
            // Spaces, upper case and a trailing slash are accepted, because the URL is normalised
            // as UrlsAreNormalised shows.
            Assert.Equal("", vault.Login(" HTTP://LOCALHOST/vaultservice/ ", "admin", "admin123"));
            object session = ServerOperations.client.ClientInstance;
            Assert.Equal("", vault.Login("http://localhost", "admin", "admin123"));
            Assert.Same(session, ServerOperations.client.ClientInstance);
            Assert.Equal("", vault.Logout());
            Assert.Equal("Do not need logout.", vault.Logout());
        }

        [Fact]
        public void UrlsAreNormalised()
        {
            ImplManagedVaultCommonFunctionClass impl = new ImplManagedVaultCommonFunctionClass();
            Assert.Equal("http://h/VaultService", impl.GetRightUrl("http://h"));
            Assert.Equal("http://h/VaultService", impl.GetRightUrl("http://h/"));
            Assert.Equal("http://h/VaultService", impl.GetRightUrl("http://h/VaultService"));
            Assert.Equal("http://h/VaultService", impl.GetRightUrl(" HTTP://H/vaultservice/ "));
        }

        [Fact]
        public void RepositoriesAreListedAndChosenByIdOrName()
        {
            Assert.Equal("", vault.Login(Url, "admin", "admin123"));
            Assert.Equal(2, vault.GetRepositoryCount(Url));
            Assert.Equal("Beta", vault.GetRepositoryName(Url, 1));
            // An index past the last repository gives an empty name rather than an error.
            Assert.Equal("", vault.GetRepositoryName(Url, 2));
            // Repository IDs start at 1, so 2 is Beta and, below, Alpha is 1.
            Assert.Equal("", vault.SetInitRepositoryByID(Url, 2));
            Assert.Equal("Beta", ServerOperations.client.ClientInstance.Repository.RepName);
            Assert.Equal("", vault.SetInitRepositoryByName(Url, "Alpha"));
            Assert.Equal(1, ServerOperations.client.ClientInstance.ActiveRepositoryID);
        }

        [Fact]
        public void LostSessionIsReconnectedWhenChoosingARepository()
        {
            Assert.Equal("", vault.Login(Url, "admin", "admin123"));
            // Drops the session behind the library's back, to check that choosing a repository
            // logs in again.
            ServerOperations.Logout();
            Assert.Equal("", vault.SetInitRepositoryByName(Url, "Beta"));
            Assert.True(ServerOperations.client.ClientInstance.Connection.Connected);
            Assert.Equal("Beta", ServerOperations.client.ClientInstance.Repository.RepName);
        }

        [Fact]
        public void FoldersAndFilesAreListedWithTheirHistory()
        {
            Assert.Equal("", vault.Login(Url, "admin", "admin123"));
            Assert.Equal(1, vault.GetFolderItemCount(Url, "Alpha", "$/456"));
            Assert.Equal("sub", vault.GetFolderItemName(Url, "Alpha", "$/456", 0));
            Assert.Equal(2, vault.GetFileItemCount(Url, "Alpha", "$/456"));
            Assert.Equal("dt123.pdf", vault.GetFileItemName(Url, "Alpha", "$/456", 1));
            // The version is the highest in the history (2); a file without history, as on the
            // next line, gives 1.
            Assert.Equal(2, vault.GetFileItemVersion(Url, "Alpha", "$/456", "$/456/dt123.pdf"));
            Assert.Equal(1, vault.GetFileItemVersion(Url, "Alpha", "$/456", "$/456/none.pdf"));
            Assert.Equal(new DateTime(2026, 2, 11, 16, 30, 0), vault.GetFileItemDate(Url, "Alpha", "$/456", "$/456/dt123.pdf"));
            Assert.Equal("admin", vault.GetFileLastCheckinBy(Url, "Alpha", "$/456", "$/456/dt123.pdf", 2));
            // With version 0 the answer is bob, who checked in version 1.
            Assert.Equal("bob", vault.GetFileLastCheckinBy(Url, "Alpha", "$/456", "$/456/dt123.pdf", 0));
        }

        [Fact]
        public void CheckOutFetchesTheFileAndHonoursExclusiveCheckOuts()
        {
            Directory.CreateDirectory(WorkingFolder);
            try
            {
                Assert.Equal("", vault.Login(Url, "admin", "admin123"));
                Assert.Equal("", vault.CheckOut(Url, "Alpha", "$/456/dt123.pdf", true, true));
                Assert.Equal("drawing", File.ReadAllText(Path.Combine(WorkingFolder, "dt123.pdf")));
                // With the last flag false the file is checked out but not copied into the working
                // folder.
                Assert.Equal("", vault.CheckOut(Url, "Alpha", "$/456/a.txt", false, false));
                Assert.False(File.Exists(Path.Combine(WorkingFolder, "a.txt")));
                Assert.Equal("", vault.CheckOut(Url, "Alpha", "$/456/a.txt", false, true));
                Assert.Equal("a", File.ReadAllText(Path.Combine(WorkingFolder, "a.txt")));
                Assert.Equal("", vault.Login(Url, "bob", "bob123"));
                // bob's shared check-out is refused while admin holds an exclusive one from the
                // first call.
                Assert.Contains("checked out exclusively by admin", vault.CheckOut(Url, "Alpha", "$/456/dt123.pdf", false, true));
            }
            finally
            {
                // Removes the fixed working folder even when an assertion fails.
                Directory.Delete(WorkingFolder, true);
            }
        }
    }
}
