/*
 * Lets COM clients log in to a Vault server, pick a repository, and read repository, folder, file
 * and history data, plus check out a file. All of it goes through the static
 * ServerOperations.client, so every instance of this class shares one session. Each listing,
 * lookup and checkout method first calls Login with the stored credentials, which returns at once
 * when the live connection already matches. Folder and file methods then call
 * SetInitRepositoryByName, which also skips when the active repository already matches. Failures
 * come back as values instead of exceptions: "" means success for string results, and otherwise
 * the string is the exception message.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using VaultClientIntegrationLib;
using VaultClientNetLib;
using VaultClientOperationsLib;
using VaultLib;


namespace NamespaceVaultComfunction
{  
    /// <summary>
    /// With ClassInterfaceType.None, COM clients see only the members of
    /// InterfaceManagedVaultCommonFunction; the ProgId and Guid are what clients register and
    /// create the object by.
    /// </summary>
    [ClassInterface( ClassInterfaceType.None )]
    [ComVisible(true)]
    [ProgId("NamespaceVaultComfunction.ImplManagedVaultCommonFunctionClass")]
    [Guid("35E8D854-F0EA-41be-83E3-B8CF131BF923")]
    public class ImplManagedVaultCommonFunctionClass: InterfaceManagedVaultCommonFunction 
	{
        //初始化变量
        string m_strUserName = "";
        /// <summary>
        /// The password, URL and user name are written only after ClientInstance.Login returns
        /// without throwing. They feed every later auto-login and the cache-rebuild retry in both
        /// repository setters.
        /// </summary>
        string m_strPassword = "";
        /// <summary>
        /// Holds the URL already passed through GetRightUrl, the same form the reuse checks compare
        /// against Connection.URLBase.
        /// </summary>
        string m_strUrl = "";//base url
        string m_strReponsitory = "";
        /// <summary>
        /// Cache folder given to the current ClientInstance.Init. The repository setters' retry
        /// switches it between two folders, so a rebuilt session never starts from the cache that
        /// was just in use.
        /// </summary>
        string m_strCacheFileFolder;
        /// <summary>
        /// Credentials start empty, so a query method called before an explicit Login tries to log
        /// in with empty user name and password. Call Login with real credentials first.
        /// </summary>
        public ImplManagedVaultCommonFunctionClass(): base()
        {
            m_strUserName = "";
            m_strPassword = "";
            m_strUrl = "";//base url
            m_strReponsitory = "";
            m_strCacheFileFolder = "";
        }        
                //登陆服务器
        [DispId(1)]
        public string Login(string strBaseUrl, string strUserName, string strPassword)
        {
            // Callers, including every query method here, treat "" as success and anything else as
            // an error message.
            string result = "";
            strBaseUrl = GetRightUrl(strBaseUrl);
            //如果之前已经登陆过，并且登陆的数据相同，则不需要重新登入
            if ((ServerOperations.client != null) &&
            (ServerOperations.client.ClientInstance != null) &&
            (ServerOperations.client.ClientInstance.Connection != null))
            {
                // A session is reused only while connected and only if user, password and URL all
                // match with case-sensitive ==. A change in any one of them falls through to a
                // full new login.
                if (ServerOperations.client.ClientInstance.Connection.Connected)
                {
                    if ((ServerOperations.client.ClientInstance.Connection.UserLogin != null) &&
                        (ServerOperations.client.ClientInstance.Connection.UserLogin == strUserName) )
                    {
                        if ((ServerOperations.client.ClientInstance.Connection.Password != null) &&
                            (ServerOperations.client.ClientInstance.Connection.Password == strPassword))
                        {
                            if ((ServerOperations.client.ClientInstance.Connection.URLBase != null) &&
                                (ServerOperations.client.ClientInstance.Connection.URLBase == strBaseUrl))
                            {
                                //已经登陆过了,并且是同样的登陆数据，直接返回成功
                                return result;
                            }
                        }
                    }
                }
            }
                    
            try
            {
                // A new ClientInstance is created on every login that isn't reused, and it
                // replaces the shared ServerOperations.client.ClientInstance. Other instances of
                // this class that use the static client see the new session too. The session it
                // replaces is logged out first.
                Logout();
                ServerOperations.client.ClientInstance = new ClientInstance();
                // Init has to run on the new ClientInstance before Login, with the access level
                // and the cache folder; that folder is recorded next so the repository setters
                // know which one to switch away from.
                ServerOperations.client.ClientInstance.Init(VaultConnection.AccessLevelType.Client, @"C:\path\to\cache\directory");
                m_strCacheFileFolder = @"C:\path\to\cache\directory";
                ServerOperations.client.LoginOptions.User = strUserName;

                //登陆
                ServerOperations.client.ClientInstance.Login(strBaseUrl, strUserName, strPassword);

                // Stored only on success, so a failed login keeps the previous credentials for
                // later auto-logins.
                m_strUserName = strUserName;
                m_strPassword = strPassword;
                m_strUrl = strBaseUrl;
            }
            catch (System.Exception ex)
            {
                // Only the message goes back; the fields still hold the last successful login.
                result = ex.Message;
            }

            return result;
        } 

                 //退出登陆服务器
        public string Logout()
        {
            // Login and the retry paths call this and ignore its return value, so neither "Do not
            // need logout." nor an exception message here stops them from building a new session.
            string result = "";

            // A null link anywhere in the chain, or a connection that is not connected, counts as
            // having no session to end.
            if ((ServerOperations.client == null) ||
                (ServerOperations.client.ClientInstance == null) ||
                (ServerOperations.client.ClientInstance.Connection == null) ||
                (!ServerOperations.client.ClientInstance.Connection.Connected))
            {
                result = "Do not need logout.";
                return result;
            }

            try
            {
                // Ends the session held by the static ServerOperations.client; any exception
                // becomes the returned message.
                ServerOperations.Logout();
            }
            catch (System.Exception ex)
            {
                result = ex.Message;
            }

            return result;
        }

        public string GetRightUrl(string strBaseUrl)
        {
            //删除首首的空格
            strBaseUrl = strBaseUrl.TrimEnd();
			strBaseUrl = strBaseUrl.TrimStart();
			// Lowercasing makes the suffix tests case-insensitive; it also lowercases host and
			// path, and only the suffix is written back with capitals.
			strBaseUrl = strBaseUrl.ToLower();

            //假如：http://server/VaultService
			if (strBaseUrl.EndsWith("vaultservice"))
			{
                int index = strBaseUrl.LastIndexOf("vaultservice");
                strBaseUrl = strBaseUrl.Substring(0, index);
				if (!strBaseUrl.EndsWith(@"/"))
				{
					strBaseUrl += @"/";
                }
                 strBaseUrl += @"VaultService";
            }
            else if (strBaseUrl.EndsWith("vaultservice/"))
            {
                int index = strBaseUrl.LastIndexOf("vaultservice/");
                strBaseUrl = strBaseUrl.Substring(0, index);
                if (!strBaseUrl.EndsWith(@"/"))
                {
                    strBaseUrl += @"/";
                }
                strBaseUrl += @"VaultService";
            }
            else
            {
                if (!strBaseUrl.EndsWith(@"/"))
                {
                    strBaseUrl += @"/";
                }

                strBaseUrl += @"VaultService";
            }

			strBaseUrl = strBaseUrl.TrimEnd();
			strBaseUrl = strBaseUrl.TrimStart();
            return strBaseUrl;
         }

        //设置服务器 repository
        [DispId(2)]
        public string SetInitRepositoryByID(string strBaseUrl, int nRepositoryID)
        {
            // Normalized so it can be compared with Connection.URLBase in the shortcut below.
            strBaseUrl = GetRightUrl(strBaseUrl);
            string result = "";
            //判断是否当前的repository
            if ((ServerOperations.client != null) &&
            (ServerOperations.client.ClientInstance != null) &&
            (ServerOperations.client.ClientInstance.Connection != null))
            {
                // Skips all work when already connected to this URL with the requested repository
                // active; the user is not compared here.
                if (ServerOperations.client.ClientInstance.Connection.Connected)
                {
                    if ((ServerOperations.client.ClientInstance.Connection.URLBase != null) &&
                        (ServerOperations.client.ClientInstance.Connection.URLBase == strBaseUrl))
                    {
                        int currentRepositoryID = ServerOperations.client.ClientInstance.ActiveRepositoryID;
                        if (currentRepositoryID == nRepositoryID)
                        {
                            return result;
                        }
                    }
                }
             }
			
			VaultLib.VaultRepositoryInfo[] arrLastRepository;
           
            try
            {
                // Selects the first listed repository whose RepID matches, by name. An ID that
                // appears in no entry changes nothing and still returns "".
                arrLastRepository = ServerOperations.ProcessCommandListRepositories();
                foreach (VaultRepositoryInfo repository in arrLastRepository)
                {
                    if (repository.RepID == nRepositoryID)
                    {
                        ServerOperations.SetRepository(repository.RepName);
                        break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Keeps the first error; it is replaced by the retry's outcome when the retry
                // runs.
                result = ex.Message;
				
				//删除缓存，重新设置ｒｅｐｏｓｉｔｏｒｙ
				if(m_strUserName != null && m_strPassword != null && m_strUrl != null && m_strCacheFileFolder != null)
				{
					   try
					   {
					       // Switches between the two cache folders; repeated failures keep
					       // alternating between them.
					       if (m_strCacheFileFolder == @"C:\path\to\cache\directory")
					       {
						    m_strCacheFileFolder = @"C:\path\to\cache\directory\NewCache";
					       }
					       else
						    {
			                   m_strCacheFileFolder = @"C:\path\to\cache\directory";
						    }
							
						   // Rebuilds the session the way Login does, but with the stored
						   // credentials and the switched cache folder. It calls
						   // ClientInstance.Login directly, so Login's reuse check cannot
						   // short-circuit it.
						   Logout();
						   ServerOperations.client.ClientInstance = new ClientInstance();
                           ServerOperations.client.ClientInstance.Init(VaultConnection.AccessLevelType.Client, m_strCacheFileFolder);
                           ServerOperations.client.LoginOptions.User = m_strUserName;
                           ServerOperations.client.ClientInstance.Login(m_strUrl, m_strUserName, m_strPassword);
						   
						   
						   VaultLib.VaultRepositoryInfo[] arrRepository;
						   // The lookup is repeated once on the fresh session; there is no further
						   // retry.
						   arrRepository = ServerOperations.ProcessCommandListRepositories();
                           foreach (VaultRepositoryInfo repository in arrRepository)
                           {
                               if (repository.RepID == nRepositoryID)
                               {
                                   ServerOperations.SetRepository(repository.RepName);
                                   break;
                               }
                           }
                           result = "";
					}
			        catch (System.Exception ex2)
					{
					    // A retry that works returns "", one that fails returns its own error.
					    result = ex2.Message;
					} 				 				
				}				
            }

            return result;
        }

        //设置服务器 repository
        [DispId(3)]
        public string SetInitRepositoryByName(string strBaseUrl, string strRepositoryName)
        {
            // Normalized for the URLBase comparison in the shortcut below.
            strBaseUrl = GetRightUrl(strBaseUrl);
            string result = "";

            if ((ServerOperations.client != null) &&
            (ServerOperations.client.ClientInstance != null) &&
            (ServerOperations.client.ClientInstance.Connection != null))
            {
                if (ServerOperations.client.ClientInstance.Connection.Connected)
                {
                    if ((ServerOperations.client.ClientInstance.Connection.URLBase != null) &&
                        (ServerOperations.client.ClientInstance.Connection.URLBase == strBaseUrl))
                    {
                        // Shortcut when connected to the same URL and the active repository's
                        // RepName equals the requested name; == makes the match case-sensitive.
                        if (ServerOperations.client.ClientInstance.Repository != null)
                        {
                            if (ServerOperations.client.ClientInstance.Repository.RepName != null)
                            {
                                if (ServerOperations.client.ClientInstance.Repository.RepName == strRepositoryName)
                                {
                                    return result;
                                }
                            }
                        }
                    }
                }
            }
			
			VaultLib.VaultRepositoryInfo[] arrLastRepository;
            try
            {
                // Passes the listed RepName, which equals the requested one. A name that no entry
                // matches leaves the repository unchanged and returns "".
                arrLastRepository = ServerOperations.ProcessCommandListRepositories();
                foreach (VaultRepositoryInfo repository in arrLastRepository)
                {
                    if (repository.RepName == strRepositoryName)
                    {
                        ServerOperations.SetRepository(repository.RepName);
                        break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                result = ex.Message;
				
				//删除缓存，重新设置ｒｅｐｏｓｉｔｏｒｙ
				if(m_strUserName != null && m_strPassword != null && m_strUrl != null && m_strCacheFileFolder != null)
				{
					   try
					   {
					       // Same cache-folder switch and session rebuild as in
					       // SetInitRepositoryByID, with the lookup matched by name.
					       if (m_strCacheFileFolder == @"C:\path\to\cache\directory")
					       {
						    m_strCacheFileFolder = @"C:\path\to\cache\directory\NewCache";
					       }
					       else
						    {
			                   m_strCacheFileFolder = @"C:\path\to\cache\directory";
						    }
						   
						   Logout();
						   ServerOperations.client.ClientInstance = new ClientInstance();
						    ServerOperations.client.ClientInstance.Init(VaultConnection.AccessLevelType.Client, m_strCacheFileFolder);

						   ServerOperations.client.LoginOptions.User = m_strUserName;
                           ServerOperations.client.ClientInstance.Login(m_strUrl, m_strUserName, m_strPassword);

                           VaultLib.VaultRepositoryInfo[] arrRepository;
                           arrRepository = ServerOperations.ProcessCommandListRepositories();
                           foreach (VaultRepositoryInfo repository in arrRepository)
                           {
                               if (repository.RepName == strRepositoryName)
                               {
                                   ServerOperations.SetRepository(repository.RepName);
                                   break;
                               }
                           }
                           result = "";
					}
			        catch (System.Exception ex2)
					{
					    result = ex2.Message;
					} 				 				
				}				
            }

            return result;
        }
        //********************Repository operation*******************
        [DispId(1025)]
        public int GetRepositoryCount(string strBaseUrl)
        {
            //如果没有登陆，自动登陆    
            if (Login(strBaseUrl, m_strUserName, m_strPassword) != "")
                return 0;

            // Login failure already mapped to 0 above. No repository is selected first; listing
            // repositories needs only a login.
            VaultLib.VaultRepositoryInfo[] repositoryInfo;
            // The list is fetched anew on every call. GetRepositoryName fetches it again too, so
            // walking indexes 0..count-1 relies on the server returning the same order each time.
            repositoryInfo = ServerOperations.ProcessCommandListRepositories();

            if (repositoryInfo != null)
            {
                return repositoryInfo.Length;
            }
            else
            {
                return 0;
            }
        }



        [DispId(1026)]
        public string GetRepositoryName(string strBaseUrl, int index)
        {
            //如果没有登陆，自动登陆
            string error = Login(strBaseUrl, m_strUserName, m_strPassword);
            // A failed login returns its message where the name would go.
            if (error != "")
                return error;

            VaultLib.VaultRepositoryInfo[] arrRepository;
            arrRepository = ServerOperations.ProcessCommandListRepositories();

            // An index at or past the end, or a null entry, returns "".
            if ((arrRepository != null) && (index < arrRepository.Length))
            {
                VaultRepositoryInfo repository = arrRepository[index];
                if (repository != null)
                {
                    return repository.RepName;
                }
            }
            return "";
        }
        //*********************folder operation**********************
        [DispId(257)]
		public int GetFolderItemCount(string strBaseUrl, string strRepositoryName, string strFolderPath)
        {
            //如果没有登陆，自动登陆
            if (Login(strBaseUrl, m_strUserName, m_strPassword) != "")
                return 0;

            // If the login or the repository switch fails, nothing is listed: the count is 0.
            if (SetInitRepositoryByName(strBaseUrl, strRepositoryName) != "")
                return 0;
					
			int nCount = 0;
			
		    VaultClientFolder items;
            // Folders in the returned VaultClientFolder holds the subfolders that are counted.
            items = ServerOperations.ProcessCommandListFolder(strFolderPath, true); 
				
			// A null listing or a null Folders collection counts as 0.
			if((items != null) && (items.Folders != null))
			{
				nCount = items.Folders.Count;
			}
			
			return nCount;
		}
		
		/// <summary>
		/// Lists the folder again and indexes into Folders, so the index must come from the same
		/// ordering GetFolderItemCount saw.
		/// </summary>
		[DispId(258)]
		public String GetFolderItemName(string strBaseUrl, string strRepositoryName, string strFolderPath, int index)
		{ 
            //如果没有登陆，自动登陆
            string error = Login(strBaseUrl, m_strUserName, m_strPassword);
            if (error != "")
                return error;

            // Login and repository errors both come back as the name string.
            error = SetInitRepositoryByName(strBaseUrl, strRepositoryName);
            if (error != "")
                return error;
            
			string strItemName = "";
							
			VaultClientFolder items;
            items = ServerOperations.ProcessCommandListFolder(strFolderPath, true); 
				
			// An index at or past the end returns "".
			if((items != null) && (items.Folders != null) && (index < items.Folders.Count))
			{
                VaultClientFolder folder = items.Folders[index] as VaultClientFolder;
                strItemName = folder.Name;			 
			}
			
			return strItemName;			
		}
		//*********************File Operation********************
		[DispId(513)]
		public int GetFileItemCount(string strBaseUrl, string strRepositoryName, string strFolderPath)
        {
            //如果没有登陆，自动登陆
            if (Login(strBaseUrl, m_strUserName, m_strPassword) != "")
                return 0;

            if (SetInitRepositoryByName(strBaseUrl, strRepositoryName) != "")
                return 0;
					
			int nCount = 0;
									
			VaultClientFolder items;
            // Files holds the files directly listed for strFolderPath, which are what is counted.
            items = ServerOperations.ProcessCommandListFolder(strFolderPath, true); 
				
			if((items != null) && (items.Files != null))
			{
				nCount = items.Files.Count;
			}
			return nCount;
		}
		
		/// <summary>
		/// Lists the folder again and indexes into Files; the index must match the ordering
		/// GetFileItemCount saw.
		/// </summary>
		[DispId(514)]
		public String GetFileItemName(string strBaseUrl, string strRepositoryName, string strFolderPath, int index)
		{
            //如果没有登陆，自动登陆
            string error = Login(strBaseUrl, m_strUserName, m_strPassword);
            if (error != "")
                return error;

            error = SetInitRepositoryByName(strBaseUrl, strRepositoryName);
            if (error != "")
                return error;
							
			string strItemName = "";
										
			VaultClientFolder items;
            items = ServerOperations.ProcessCommandListFolder(strFolderPath, true); 
				
			// An index at or past the end returns "".
			if((items != null) && (items.Files != null) && (index < items.Files.Count))
			{
                VaultClientFile file = items.Files[index] as VaultClientFile;
                strItemName = file.Name;			 
			}
			
			return strItemName;			
		}
		
		/// <summary>
		/// Returns 1 when the login fails, the repository switch fails, or no listed file matches.
		/// </summary>
		[DispId(515)]
        public long GetFileItemVersion(string strBaseUrl, string strRepositoryName, string strFolderPath, string strFileFullPath)
		{
            //如果没有登陆，自动登陆
            if (Login(strBaseUrl, m_strUserName, m_strPassword) != "")
                return 1;

            if (SetInitRepositoryByName(strBaseUrl, strRepositoryName) != "")
                return 1;
					
			long nVersion = 1;
										
			 VaultClientFolder items;
            items = ServerOperations.ProcessCommandListFolder(strFolderPath, true); 
				
			if((items != null) && (items.Files != null))
			{
				if (items.Files.Count > 0)
				{
                    VaultClientFile file;
                    for (int i = 0; i < items.Files.Count; i++)
                    {
                        file = items.Files[i] as VaultClientFile;
                        // Exact, case-sensitive comparison of full repository paths; the first
                        // match wins.
                        if (file.FullPath == strFileFullPath)
                        {
                            nVersion = file.Version;
                            break;
                        }
                    }
				}
			}
			
			return nVersion;
		}
		
		/// <summary>
		/// DateTime.Now is the fallback when the login fails, the repository switch fails, or no
		/// listed file matches.
		/// </summary>
		[DispId(516)]
		public System.DateTime GetFileItemDate(string strBaseUrl, string strRepositoryName, string strFolderPath, string strFileFullPath)
		{
            //如果没有登陆，自动登陆
            if (Login(strBaseUrl, m_strUserName, m_strPassword) != "")
                return System.DateTime.Now;

            if (SetInitRepositoryByName(strBaseUrl, strRepositoryName) != "")
                return System.DateTime.Now;
						
			System.DateTime myDate = System.DateTime.Now;
										
			 VaultClientFolder items;
            items = ServerOperations.ProcessCommandListFolder(strFolderPath, true); 
				
			if((items != null) && (items.Files != null))
			{
				if (items.Files.Count > 0)
				{
                    VaultClientFile file;
                    for (int i = 0; i < items.Files.Count; i++)
                    {
                        file = items.Files[i] as VaultClientFile;
                        if (file.FullPath == strFileFullPath)
                        {
                            // TxDate.GetDateTime converts the file's transaction date into a
                            // System.DateTime.
                            myDate = file.TxDate.GetDateTime();
                            break;
                        }
                    }
				}
			}
			
			return myDate;		
		}
		
		[DispId(517)]
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]		
		public String GetFileLastCheckinBy(string strBaseUrl, string strRepositoryName, string strFolderPath, string strFileFullPath, int nVersion)
		{
			string lastCheckin = "";
            //如果没有登陆，自动登陆
            string error = Login(strBaseUrl, m_strUserName, m_strPassword);
            if (error != "")
                return error;

            error = SetInitRepositoryByName(strBaseUrl, strRepositoryName);
            if (error != "")
                return error;
			
			// Sets the history range. nVersion 0 or below reads versions 0 to 1; e.g. nVersion 5
			// reads from version 5 to version 5 only.
			int startVersion=0;
			if(nVersion <= 0)
			{
				startVersion = 0;
				nVersion = 1;
			
			}
			else
			{
				startVersion = nVersion;
			}
			
			
			 try 
			 {
                   // History is read for strFileFullPath alone, sorted ascending by date, with the
                   // version range worked out above.
                   VaultHistoryItem[] arraItems = ServerOperations.ProcessCommandHistory(strFileFullPath,
                         false,
                         DateSortOption.Ascending,
                         null,
                         null,
                         null,
                         null,
                         null,
                         null,
                         startVersion,
                         nVersion,
                         1);
						 
				   if (arraItems != null)
					{
						// Returns the user of the first item, the earliest in the range. An empty
						// or null result falls through to "".
						for(int  i = 0;i<arraItems.Length;i++)
                        {
                             VaultHistoryItem versionHistoryItem = arraItems[i];
                             if (i == 0)
                             {
                                   lastCheckin = versionHistoryItem.UserName;
                                   return lastCheckin;
                              }
                         }	
                        
					}
				} 
			    catch (System.Exception ex) 
			    {
				      // A history error comes back as its message, as a failed login does, not as
				      // the "" of a file with no history.
				      return ex.Message;
			    }

            return lastCheckin;					
		}
				
   	 		//***********************checkOut******************
		 public string CheckOut(string strBaseUrl, string strRepositoryName, string strFileFullPath, bool checkoutExclusive, bool getLatest)
         {
             string result = "";

            //如果没有登陆，自动登陆
             result = Login(strBaseUrl, m_strUserName, m_strPassword);
             if (result != "")
                 return result;

             result = SetInitRepositoryByName(strBaseUrl, strRepositoryName);
             if (result != "")
                 return result;


             // ProcessCommandCheckout takes a string array, so the single path is wrapped and
             // converted.
             System.Collections.ArrayList arryFilePath = new System.Collections.ArrayList();
             arryFilePath.Add(strFileFullPath);

             try
             {

                // Options handed to the checkout: local copies are overwritten instead of merged,
                // made writable, and given Unix line endings.
                GetOptions getOptions = new GetOptions();
                getOptions.Merge = MergeType.Overwrite;
                getOptions.Recursive = true;
                getOptions.MakeWritable = MakeWritableType.MakeAllWritable;
                getOptions.SetFileTime = SetFileTimeType.None;
                getOptions.PerformDeletions = PerformDeletionsType.RemoveWorkingCopy;
                getOptions.OverrideEOL = VaultEOL.Unix;

                 //设置working folder
                 //工作目录F:\\vaultCheckout需要物理上存在，并且为Vault的working folder
                  string strLocalWorkingFolder = @"F:\vaultCheckout\123";
                 // The working folder must be mapped before the checkout; the Chinese comment
                 // above notes it has to exist on disk.
                 ServerOperations.SetWorkingFolder(strFileFullPath, strLocalWorkingFolder, false);
			
                //开始Vault check out 下载文件
                 ServerOperations.ProcessCommandCheckout(arryFilePath.ToArray(typeof(string)) as string[], checkoutExclusive, getLatest, getOptions);               
             }
             catch (System.Exception ex)
             {
                 // A failure while mapping the folder or checking out comes back as its message.
                 result = ex.Message;
             }

             return result;
         }              
    }
}
