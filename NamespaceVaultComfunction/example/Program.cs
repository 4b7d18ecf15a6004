/*
 * A command-line client for the library's vault interface. It logs in and prints every repository.
 * It then prints the subfolders and files of one folder, with each file's version, date and last
 * check-in user. Finally it checks one file out and logs out.
 */
using System;
using NamespaceVaultComfunction;

namespace Example
{
    /// <summary>
    /// What a COM client does with the library: log in, list repositories, a folder and its files, check a file out, log out.
    /// Usage: Example.exe url user password repository folder file
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 6)
            {
                Console.WriteLine("usage: Example.exe url user password repository folder file");
                // Exit code 2 means too few arguments and 1 means a failed login; an empty string
                // from the library means success.
                return 2;
            }
            string url = args[0], repository = args[3], folder = args[4];
            InterfaceManagedVaultCommonFunction vault = new ImplManagedVaultCommonFunctionClass();
            string result = vault.Login(url, args[1], args[2]);
            if (result != "")
            {
                Console.WriteLine("Login failed: {0}", result);
                return 1;
            }
            for (int i = 0; i < vault.GetRepositoryCount(url); i++)
                Console.WriteLine("Repository: {0}", vault.GetRepositoryName(url, i));
            for (int i = 0; i < vault.GetFolderItemCount(url, repository, folder); i++)
                Console.WriteLine("Folder: {0}", vault.GetFolderItemName(url, repository, folder, i));
            for (int i = 0; i < vault.GetFileItemCount(url, repository, folder); i++)
            {
                // Joins with exactly one slash whether or not the folder ends in one: "$/456/" and
                // "a.txt" give "$/456/a.txt".
                string path = folder.TrimEnd('/') + "/" + vault.GetFileItemName(url, repository, folder, i);
                long version = vault.GetFileItemVersion(url, repository, folder, path);
                Console.WriteLine("File: {0}  version {1}  {2:yyyy-MM-dd HH:mm}  last check-in by {3}", path, version,
                    vault.GetFileItemDate(url, repository, folder, path), vault.GetFileLastCheckinBy(url, repository, folder, path, (int)version));
            }
            // The tests show the fourth flag makes a check-out exclusive and the fifth copies the
            // file into the working folder, so this is a shared check-out that fetches the file.
            result = vault.CheckOut(url, repository, args[5], false, true);
            Console.WriteLine("Check out {0}: {1}", args[5], result == "" ? "done" : result);
            result = vault.Logout();
            Console.WriteLine("Logout: {0}", result == "" ? "done" : result);
            return 0;
        }
    }
}
