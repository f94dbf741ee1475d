/*
 * Creates the installer's folder layout and gives each new folder access rules built from fixed
 * Windows groups and from local accounts found through the WinNT directory provider.
 * SetupInstallDirectories picks a free root under the install folder, creates it with its site and
 * core subfolders through CreateWFIDirectory, and stores the three paths back into the settings.
 * CreateWFIDirectory first removes any folder already at the path, using the recursive delete that
 * clears read-only flags. The local account names are read once and kept in a static list for the
 * rest of the process.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Security.AccessControl;

namespace LanteDex.WordFrame.Install.IO
{
	internal class FileSystemManager
	{
		private const string ROOT_WFI_FOLDER = "wfi";
		/// <summary>
		/// Names of the two subfolders created under each instance root.
		/// </summary>
		private const string ROOT_WFI_SITE_FOLDER = "site";
		private const string ROOT_WFI_CORE_FOLDER = "core";

		/// <summary>
		/// Cached local account names: null until GetWindowsUsers first runs, then reused by every
		/// later call, so group changes made after that are not seen.
		/// </summary>
		private static List<string> usersList;

		/// <summary>
		/// Reads InstallFolder and InstanceName from the settings and fills in WFIRootFolder,
		/// WFICoreRootFolder and WFISiteRootFolder, so callers must read those paths only after
		/// this returns.
		/// </summary>
		public static void SetupInstallDirectories(InstallSettings settings)
		{
			// check the installation directory exists and create it otherwise
			// this will be the actual installation root.
			if (!Directory.Exists(settings.DirectorySettings.InstallFolder))
			{
				CreateWFIDirectory(settings.DirectorySettings.InstallFolder);
			}

			///////////////////////////////////////////////////
			// setup the sub-root directories:
			//	 - WFI site folder linking the webapp
			//	 - WFI core folder linking the WFI Core and the activated templates.
			///////////////////////////////////////////////////

			// determine the free human readable root folder - allow up to 10000 webapps with the same
			// name on the system.
			string rootFolder = Path.Combine(settings.DirectorySettings.InstallFolder, settings.IisSettings.InstanceName);
			// When the instance folder is taken, a numbered name is used instead: for install
			// folder wfi and instance blog, this gives wfi\blog1, or wfi\blog2 if blog1 exists
			// too.
			if (Directory.Exists(rootFolder))
			{
				rootFolder = GetFreeRootPath(settings.DirectorySettings.InstallFolder, settings.IisSettings.InstanceName);
			}
			string coreFolder = Path.Combine(rootFolder, ROOT_WFI_CORE_FOLDER);
			string siteFolder = Path.Combine(rootFolder, ROOT_WFI_SITE_FOLDER);

			// The root must be created first, because CreateWFIDirectory deletes an existing
			// folder and would remove the subfolders if the root came after them.
			CreateWFIDirectory(rootFolder);
			CreateWFIDirectory(siteFolder);
			CreateWFIDirectory(coreFolder);

			// save the paths in the install settings
			settings.DirectorySettings.WFIRootFolder = rootFolder;
			settings.DirectorySettings.WFICoreRootFolder = coreFolder;
			settings.DirectorySettings.WFISiteRootFolder = siteFolder;
		}

		/// <summary>
		/// Replaces the access rules on a folder, on each file in it and, through recursion, on
		/// each subfolder, giving the files rules with NoPropagateInherit.
		/// </summary>
		private static void SetDirectoryAccess(DirectoryInfo dInfo)
		{
			DirectorySecurity dirSecurity = (DirectorySecurity) CreateFileSystemSecurity(true);
			dInfo.SetAccessControl(dirSecurity);

			// process files inside the directory
			FileInfo[] fInfos = dInfo.GetFiles();
			foreach (FileInfo fInfo in fInfos)
			{
				FileSecurity fileSecurity = (FileSecurity) CreateFileSystemSecurity(false, PropagationFlags.NoPropagateInherit);
				fInfo.SetAccessControl(fileSecurity);
			}

			// process directories inside the directory
			DirectoryInfo[] dInfos = dInfo.GetDirectories();
			foreach (DirectoryInfo subDirInfo in dInfos)
			{
				SetDirectoryAccess(subDirInfo);
			}
		}

		/// <summary>
		/// Any folder already at the path is deleted with all its contents, so on success the
		/// result is an empty folder created with the rules from CreateFileSystemSecurity.
		/// </summary>
		public static void CreateWFIDirectory(string directoryPath)
		{
			// if a directory with the same name exists remove it first
			if (Directory.Exists(directoryPath))
			{
				DeleteDirectory(directoryPath);
			}

			DirectorySecurity dirSecurity = (DirectorySecurity) CreateFileSystemSecurity(true);
			Directory.CreateDirectory(directoryPath, dirSecurity);
		}

		private static FileSystemSecurity CreateFileSystemSecurity(bool forDirectory)
		{
			return CreateFileSystemSecurity(forDirectory, PropagationFlags.None);
		}

		/// <summary>
		/// Builds a new security object with full control for Administrators and NETWORK SERVICE
		/// and read and execute for Users. It also gives full control to each cached local account
		/// whose name starts with IWAM_ or IUSR_ (case-sensitive) or equals aspnet or administrator
		/// (any case).
		/// </summary>
		private static FileSystemSecurity CreateFileSystemSecurity(bool forDirectory, PropagationFlags propagationFlags)
		{
			FileSystemSecurity fSecurity;
			if (forDirectory)
			{
				fSecurity = new DirectorySecurity();
			}
			else
			{
				fSecurity = new FileSecurity();
			}

			AppendFileSystemAccessRule("Administrators", fSecurity, propagationFlags);
			AppendFileSystemAccessRule("Users", fSecurity, propagationFlags, FileSystemRights.ReadAndExecute);
			AppendFileSystemAccessRule("NETWORK SERVICE", fSecurity, propagationFlags);

			// find and append the neccessary IIS_? account
			List<string> identities = GetWindowsUsers();
			foreach (string identity in identities)
			{
				if (identity.StartsWith("IWAM_"))
				{
					AppendFileSystemAccessRule(identity, fSecurity, propagationFlags);
				}
				if (identity.StartsWith("IUSR_"))
				{
					AppendFileSystemAccessRule(identity, fSecurity, propagationFlags);
				}
				if (identity.ToLowerInvariant().Equals("aspnet"))
				{
					AppendFileSystemAccessRule(identity, fSecurity, propagationFlags);
				}
				if (identity.ToLowerInvariant().Equals("administrator"))
				{
					AppendFileSystemAccessRule(identity, fSecurity, propagationFlags);
				}
			}

			return fSecurity;
		}

		private static void AppendFileSystemAccessRule(string identity, FileSystemSecurity fsSecurity,
		                                               PropagationFlags propagateFlags)
		{
			AppendFileSystemAccessRule(identity, fsSecurity, propagateFlags, FileSystemRights.FullControl);
		}

		/// <summary>
		/// Every rule is an Allow rule inherited by subfolders and files, and propagateFlags only
		/// limits how far that inheritance reaches.
		/// </summary>
		private static void AppendFileSystemAccessRule(string identity, FileSystemSecurity fsSecurity,
		                                               PropagationFlags propagateFlags, FileSystemRights rights)
		{
			// A rule that cannot be built or added, such as one for a name that does not map to an
			// account, is skipped, and the other rules still apply.
			try
			{
				fsSecurity.AddAccessRule(new FileSystemAccessRule(identity, rights,
				                                                  InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
				                                                  propagateFlags, AccessControlType.Allow));
			}
			catch
            {
				// ignore exceptions
			}
		}

		private static void AppendFileSystemAccessRule(string identity, FileSystemSecurity fsSecurity)
		{
			AppendFileSystemAccessRule(identity, fsSecurity, PropagationFlags.None);
		}

		/// <summary>
		/// Deletes each file through DeleteFile, which clears its read-only flag, and recurses into
		/// subfolders before the final Delete(true), because read-only files would otherwise make
		/// the recursive delete fail. A path that does not exist is a no-op.
		/// </summary>
		public static void DeleteDirectory(string directoryPath)
		{
			if (!Directory.Exists(directoryPath))
			{
				return;
			}

			DirectoryInfo dInfo = new DirectoryInfo(directoryPath);
			FileInfo[] files = dInfo.GetFiles();
			foreach (FileInfo file in files)
			{
				DeleteFile(file.FullName);
			}

			DirectoryInfo[] subfolders = dInfo.GetDirectories();
			foreach (DirectoryInfo subfolder in subfolders)
			{
				DeleteDirectory(subfolder.FullName);
			}

			dInfo.Delete(true);
		}

		public static void DeleteFile(string filePath)
		{
			if (!File.Exists(filePath))
			{
				return;
			}
			new FileInfo(filePath) {IsReadOnly = false}.Delete();
		}

		/// <summary>
		/// Tries prefix1 through prefix9999 under installPath and returns the first one that does
		/// not exist. If all of them are taken, it falls back to a random file name.
		/// </summary>
		private static string GetFreeRootPath(string installPath, string prefix)
		{
			for (int folderIndex = 1; folderIndex < 10000; folderIndex++)
			{
				string newRootPath = Path.Combine(installPath, prefix + folderIndex);
				if (!Directory.Exists(newRootPath))
				{
					return newRootPath;
				}
			}

			return Path.Combine(installPath, Path.GetRandomFileName());
		}

		/// <summary>
		/// Collects the member names of the local administrators, users and guests groups, in that
		/// order, through the WinNT provider. Names already added are skipped when reading the
		/// users and guests groups.
		/// </summary>
		private static List<string> GetWindowsUsers()
		{
			if (usersList != null)
			{
				return usersList;
			}

			usersList = new List<string>();

			var machineDirectory = new DirectoryEntry("WinNT://" + Environment.MachineName);

			// add users from 'administrators'
			var adminGroup = machineDirectory.Children.Find("administrators", "group");
			var members = adminGroup.Invoke("members", null);
			foreach (var member in ((System.Collections.IEnumerable) members))
			{
				var user = new DirectoryEntry(member);
				usersList.Add(user.Name);
			}

			// add users from 'users'
			var usersGroup = machineDirectory.Children.Find("users", "group");
			members = usersGroup.Invoke("members", null);
			foreach (var member in (System.Collections.IEnumerable) members)
			{
				var user = new DirectoryEntry(member);
				if (!usersList.Contains(user.Name))
				{
					usersList.Add(user.Name);
				}
			}

			// add users from 'guests'
			var guestsGroup = machineDirectory.Children.Find("guests", "group");
			members = guestsGroup.Invoke("members", null);
			foreach (var member in (System.Collections.IEnumerable) members)
			{
				var user = new DirectoryEntry(member);
				if (!usersList.Contains(user.Name))
				{
					usersList.Add(user.Name);
				}
			}

			return usersList;
		}
	}
}
