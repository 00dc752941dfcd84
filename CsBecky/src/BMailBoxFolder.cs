/*
 * Builds a tree of STreeElement nodes that mirrors a mailbox's subdirectories, with one
 * BFolderNode in each node. The root node is labelled with the account name and is checked by
 * default. getFolders walks the tree depth-first. It skips any directory whose name matches an
 * ignored BFolderDisplayNames entry, along with its whole subtree. A matched directory is renamed
 * and takes the entry's default check, and an unmatched one inherits its parent's check. A
 * directory that cannot be listed simply ends that branch.
 */
using System.IO;
using Seal.Win32;
using Seal.Collections;

namespace CsBecky
{
	public class BMailBoxFolder
	{
		public class BFolderNode
		{
			public string DisplayName { get; set; }

			public string FullPath { get; set; }

			public bool DefaultCheck { get; set; }

			public BFolderNode(string name, string path, bool check)
			{
				DefaultCheck = check;
				DisplayName = name;
				FullPath = path;
			}

		}
		public string RootFolder { get; set; }
		public STreeElement Root { get; set; }
		public BMailBoxFolder(MailBoxProperty prop, string rootFolder)
		{
			RootFolder = rootFolder;
			BFolderNode bfn = new BFolderNode(prop.Account.Name, rootFolder, true);
			Root = new STreeElement(bfn);
			this.getFolders(Root, rootFolder);
		}

		private void getFolders(STreeElement node, string parentFolder)
		{
			string[] children = null;
			try 
			{
				// Any listing error, such as denied access, is swallowed and treated as having no
				// children.
				children = Directory.GetDirectories(parentFolder);
			}
			catch
			{
				children = null;
			}

			if (children == null)
				return;

			BFolderNode parentData = node.Value as BFolderNode;
			foreach (string child in children)
			{
				string fname = Path.GetFileName(child);
				string displayName = fname;

				bool ignore = false;
				// Starts from the parent's check state, so unmatched subfolders follow their
				// parent.
				bool dcheck = parentData.DefaultCheck;
				// Only the first entry whose key equals the directory name is used.
				foreach (SDiisplayNamePair snp in CsBecky.BFolderDisplayNames)
				{
					if (fname == snp.Key)
					{
						// This assigns the entry's Ignore flag as well as testing it, so an
						// ignored match leaves the loop with ignore set.
						if ((ignore = snp.Ignore))
							break;
						else
						{
							displayName = snp.Value;
							dcheck = snp.DefaultCheck;
							break;
						}
					}
				}

				if (!ignore)
				{
					string fullpath = WinFunc.MakePath(null, parentFolder, fname);
					STreeElement fld = new STreeElement(new BFolderNode(displayName, fullpath, dcheck));
					node.Add(fld);
					this.getFolders(fld, fullpath);
				}
			}
		}
	}
}
