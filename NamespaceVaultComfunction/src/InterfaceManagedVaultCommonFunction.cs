/*
 * Declares the dual COM interface that ImplManagedVaultCommonFunctionClass implements, grouped by
 * DispId: 1–4 for session and repository setup, 257–258 for folders, 513–517 for files, 768 for
 * checkout, 1025–1026 for repositories. With PreserveSig, every member hands its value straight
 * back to COM clients. Errors arrive as message strings or as fallback values.
 */
using System;
using System.Runtime.InteropServices;


namespace NamespaceVaultComfunction
{
    /// <summary>
    /// A dual interface can be called through its vtable or late-bound by DispId, so late-bound
    /// clients depend on these DispIds and on the Guid staying the same.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("F8416AD2-F9AA-4026-BA7C-1CDDF9ACAB0E")]
    public interface InterfaceManagedVaultCommonFunction
	{
			
	    //********************Login and logout operation*******************
		//通过绝对URL和用户名和密码登录
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		[DispId(1)]
		String Login(string strBaseUrl, string strUserName, string strPassword);	

		//根据repositoryID设置登录repository
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		[DispId(2)]
		String SetInitRepositoryByID(string strBaseUrl, int nRepositoryID);

		//根据repositoryName设置登录repository
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		[DispId(3)]
		String SetInitRepositoryByName(string strBaseUrl, string strRepositoryName);			

		//退出登录服务器
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		[DispId(4)]
		String Logout();		
		
		//********************folder items operation*******************
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		[DispId(257)]
		int GetFolderItemCount(string strBaseUrl, string strRepositoryName, string strFolderPath);
				
		/// <summary>
		/// index is zero-based into the subfolders counted by GetFolderItemCount; an out-of-range
		/// index returns "".
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		[DispId(258)]
		String GetFolderItemName(string strBaseUrl, string strRepositoryName, string strFolderPath, int index);     
        		
		
		//********************File items operation*******************
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		[DispId(513)]
		int GetFileItemCount(string strBaseUrl, string strRepositoryName, string strFolderPath);
			
		/// <summary>
		/// index is zero-based into the files counted by GetFileItemCount; an out-of-range index
		/// returns "".
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		[DispId(514)]
		String GetFileItemName(string strBaseUrl, string strRepositoryName, string strFolderPath, int index);

		/// <summary>
		/// Returns 1 when the file is not found or the login or repository switch fails.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		[DispId(515)]
		long GetFileItemVersion(string strBaseUrl, string strRepositoryName, string strFolderPath, string strFileFullPath);
		
		/// <summary>
		/// Returns the current time when the file is not found or the login or repository switch
		/// fails.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		[DispId(516)]
		System.DateTime GetFileItemDate(string strBaseUrl, string strRepositoryName, string strFolderPath, string strFileFullPath);
		
		/// <summary>
		/// Returns the user of the given version; nVersion 0 or below reads the range 0 to 1.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		[DispId(517)]
		String GetFileLastCheckinBy(string strBaseUrl, string strRepositoryName, string strFolderPath, string strFileFullPath, int nVersion);
	
		//********************checkOut operation*******************
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        [DispId(768)]
		String CheckOut(string strBaseUrl, string strRepositoryName, string strFileFullPath, bool checkoutExclusive, bool getLatest);			
		//********************Repository operation*******************
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		[DispId(1025)]
		int GetRepositoryCount(string strBaseUrl);
		
		/// <summary>
		/// index is zero-based into the list counted by GetRepositoryCount.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
		[DispId(1026)]
		String GetRepositoryName(string strBaseUrl, int index);			
		
	} 

}
