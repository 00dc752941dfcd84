/*
 * Keeps each mail account's sorting rules and stores them as one XML file per account. A
 * `_FolderInfo` names a folder, and folders count as equal when their EntryID matches. Each
 * trigger folder maps to a `_FolderRule`, which holds the target folders. Each `_TargetFolder`
 * holds a tree of `_Condition` nodes. `_AccountRule` builds its file name from the SMTP address.
 * `LazyLoad` merges the file into `FilterRules` over any folders already registered with
 * `AddFolder`, and `Save` writes every entry back, so rules for unregistered trigger folders
 * survive a round trip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Interop.Outlook;
using Seal.Collections;
using Seal.Slogger;
using SsModelDefine;

namespace SsOutlook.BizFilter
{
	/// <summary>
	/// Outlook フォルダの識別情報 (EntryID, FolderPath, Name)。EntryID が同じなら同じフォルダ
	/// </summary>
	public class _FolderInfo
	{
		public string EntryID { get; }
		public string FolderPath { get; }
		public string Name { get; }

		public _FolderInfo(MAPIFolder folder)
			: this(folder.EntryID, folder.FolderPath, folder.Name)
		{
		}

		/// <summary>ルールファイルから復元する</summary>
		internal _FolderInfo(string entryId, string folderPath, string name)
		{
			// Null parts become empty strings, so `GetHashCode` and the XML attributes written by
			// `writeFolder` never receive null.
			EntryID = entryId ?? "";
			FolderPath = folderPath ?? "";
			Name = name ?? "";
		}

		public override bool Equals(object obj)
		{
			// Only EntryID counts, so two infos with different FolderPath or Name still match as
			// dictionary keys and in `FindFolderTarget`.
			return obj is _FolderInfo other && other.EntryID == EntryID;
		}

		public override int GetHashCode()
		{
			return EntryID.GetHashCode();
		}
	}

	/// <summary>
	/// 振り分け先フォルダ 1 つのルール。TopCondition の子が条件 (_Condition)、孫は AND 条件
	/// </summary>
	public class _TargetFolder
	{
		public string Name { get; set; }
		public bool Disabled { get; set; }
		/// <summary>
		/// The root node carries no value; `writeConditions` and `readConditions` treat its
		/// children as the conditions and nest deeper levels beneath each one.
		/// </summary>
		public STreeElement TopCondition { get; } = new STreeElement(null);
		public _FolderInfo Folder { get; }

		public _TargetFolder(MAPIFolder folder)
			: this(new _FolderInfo(folder))
		{
		}

		internal _TargetFolder(_FolderInfo folder)
		{
			Folder = folder;
			// This is only the initial name; `LazyLoad` replaces it with the stored Name
			// attribute.
			Name = folder.Name;
		}
	}

	/// <summary>
	/// 振り分け条件 1 つ (対象ヘッダ、文字列、比較方法)
	/// </summary>
	public class _Condition
	{
		public EStrComparisonType ComparisonType { get; set; }
		public bool IgnoreCase { get; set; }
		public List<string> Keys { get; set; } = new List<string>();
		public EStrMatchType MatchType { get; set; }
		public bool NotExist { get; set; }
		public bool RegExp { get; set; }
		public string Text { get; set; } = "";

		/// <summary>条件を読める 1 行にしたもの (例: "Subject に hello を含む")</summary>
		public string DisplayName
		{
			get
			{
				string keys = string.Join(",", Keys ?? new List<string>());
				// "のいずれか" is added only for MATCH_ANY with two or more keys, e.g. Keys
				// ["From","To"], Text "abc", CONTAINS, NotExist false gives "From,To のいずれか に abc
				// を含む".
				if (Keys != null && 1 < Keys.Count && MatchType == EStrMatchType.MATCH_ANY)
				{
					keys += " のいずれか";
				}
				// Any comparison type other than CONTAINS gets the match wording.
				string verb = (ComparisonType == EStrComparisonType.CONTAINS)
					? (NotExist ? "を含まない" : "を含む")
					: (NotExist ? "と一致しない" : "と一致する");
				return string.Format("{0} に {1} {2}{3}{4}", keys, Text, verb,
					RegExp ? " (正規表現)" : "", IgnoreCase ? " (大文字小文字を区別しない)" : "");
			}
		}
	}

	/// <summary>
	/// 振り分けのきっかけになるフォルダ (受信トレイ等) 1 つのルール一式
	/// </summary>
	public class _FolderRule
	{
		public List<_TargetFolder> TargetFolders { get; } = new List<_TargetFolder>();

		/// <summary>ルール一式を置くフォルダ (dir そのもの。なければ作る)</summary>
		public static string filterDataPath(string dir)
		{
			// `CreateDirectory` does nothing when the folder already exists, and `dir` is returned
			// unchanged.
			Directory.CreateDirectory(dir);
			return dir;
		}
	}

	/// <summary>
	/// アカウント 1 つのルール一式。フォルダ dir の "&lt;smtp&gt;.xml" 1 ファイルに保存する。
	/// 登録していないきっかけフォルダのルールも読み込んで残し、Save で書き戻す
	/// </summary>
	public class _AccountRule
	{
		private readonly string filePath;
		/// <summary>
		/// This is set only after a successful parse, so a missing file or a failed load is tried
		/// again on the next call.
		/// </summary>
		private bool loaded;

		public Dictionary<_FolderInfo, _FolderRule> FilterRules { get; } = new Dictionary<_FolderInfo, _FolderRule>();

		public _AccountRule(string dir, string smtp)
		{
			string name = string.Concat((smtp ?? "").Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
			filePath = Path.Combine(dir, name + ".xml");
		}

		/// <summary>きっかけフォルダを空のルールで登録する</summary>
		public void AddFolder(_FolderInfo folder)
		{
			// An existing rule is kept, so calling this after `LazyLoad` does not wipe loaded
			// targets.
			if (!FilterRules.ContainsKey(folder))
			{
				FilterRules[folder] = new _FolderRule();
			}
		}

		/// <summary>ルールファイルがあれば読み込む (初回のみ)。読めなければログに残して false</summary>
		public bool LazyLoad(SscLogger logger)
		{
			if (loaded || !File.Exists(filePath))
			{
				return true;
			}
			try
			{
				// Parsing goes into a separate dictionary, so an exception partway through leaves
				// `FilterRules` untouched.
				var rules = new Dictionary<_FolderInfo, _FolderRule>();
				foreach (var xf in XDocument.Load(filePath).Root.Elements("FolderRule"))
				{
					var rule = new _FolderRule();
					foreach (var xt in xf.Elements("TargetFolder"))
					{
						// A TargetFolder without a Folder element makes `readFolder` throw, and
						// the catch below turns that into false.
						var target = new _TargetFolder(readFolder(xt.Element("Folder")))
						{
							Name = (string)xt.Attribute("Name") ?? "",
							Disabled = (bool?)xt.Attribute("Disabled") ?? false,
						};
						readConditions(xt, target.TopCondition);
						rule.TargetFolders.Add(target);
					}
					// When two FolderRule elements share an EntryID, the later one wins.
					rules[readFolder(xf.Element("Folder"))] = rule;
				}
				foreach (var kv in rules)
				{
					// For a key that is already present, the indexer replaces only the value and
					// keeps the existing key object, so a folder registered by `AddFolder` keeps
					// its own FolderPath and Name.
					FilterRules[kv.Key] = kv.Value;
				}
				loaded = true;
				return true;
			}
			catch (System.Exception e)
			{
				// The failure is logged at INFO level, and `FilterRules` keeps its previous
				// contents.
				logger?.put("BizFilter ルールを読み込めませんでした：" + filePath + Environment.NewLine + e.Message, ELogLevel.INFO);
				return false;
			}
		}

		/// <summary>trigger のルールのうち振り分け先が target のもの。なければ null</summary>
		public _TargetFolder FindFolderTarget(_FolderInfo trigger, _FolderInfo target)
		{
			_FolderRule rule;
			if (trigger == null || !FilterRules.TryGetValue(trigger, out rule))
			{
				return null;
			}
			// The first target with the same EntryID is returned; a null target matches nothing.
			return rule.TargetFolders.FirstOrDefault(t => t.Folder.Equals(target));
		}

		/// <summary>アカウントのルール一式をファイルに書く。失敗すればログに残して false</summary>
		public bool Save(SscLogger logger)
		{
			try
			{
				// The layout is AccountRule > FolderRule(Folder, TargetFolder*) >
				// TargetFolder(Folder, Condition*), which is the shape `LazyLoad` reads back.
				var root = new XElement("AccountRule",
					FilterRules.Select(kv => new XElement("FolderRule",
						writeFolder(kv.Key),
						kv.Value.TargetFolders.Select(t => new XElement("TargetFolder",
							new XAttribute("Name", t.Name ?? ""),
							new XAttribute("Disabled", t.Disabled),
							writeFolder(t.Folder),
							writeConditions(t.TopCondition))))));
				// The directory is created again in case it was removed after the constructor ran.
				Directory.CreateDirectory(Path.GetDirectoryName(filePath));
				new XDocument(root).Save(filePath);
				return true;
			}
			catch (System.Exception e)
			{
				logger?.put("BizFilter ルールを保存できませんでした：" + filePath + Environment.NewLine + e.Message, ELogLevel.INFO);
				return false;
			}
		}

		private static XElement writeFolder(_FolderInfo f)
		{
			return new XElement("Folder", new XAttribute("EntryID", f.EntryID),
				new XAttribute("FolderPath", f.FolderPath), new XAttribute("Name", f.Name));
		}

		private static _FolderInfo readFolder(XElement x)
		{
			return new _FolderInfo((string)x.Attribute("EntryID"), (string)x.Attribute("FolderPath"), (string)x.Attribute("Name"));
		}

		private static IEnumerable<XElement> writeConditions(STreeElement parent)
		{
			foreach (var child in parent.Children)
			{
				// A child without a `_Condition` value is skipped together with its whole subtree.
				var c = child.Value as _Condition;
				if (c == null) continue;
				yield return new XElement("Condition",
					new XAttribute("ComparisonType", c.ComparisonType),
					new XAttribute("IgnoreCase", c.IgnoreCase),
					new XAttribute("MatchType", c.MatchType),
					new XAttribute("NotExist", c.NotExist),
					new XAttribute("RegExp", c.RegExp),
					new XAttribute("Text", c.Text ?? ""),
					(c.Keys ?? new List<string>()).Select(k => new XElement("Key", k)),
					writeConditions(child));
			}
		}

		private static void readConditions(XElement x, STreeElement parent)
		{
			foreach (var xc in x.Elements("Condition"))
			{
				// A missing ComparisonType, MatchType, IgnoreCase, NotExist or RegExp attribute
				// throws, which fails the whole `LazyLoad`; only Text may be absent.
				var c = new _Condition
				{
					ComparisonType = (EStrComparisonType)Enum.Parse(typeof(EStrComparisonType), (string)xc.Attribute("ComparisonType")),
					IgnoreCase = (bool)xc.Attribute("IgnoreCase"),
					Keys = xc.Elements("Key").Select(k => k.Value).ToList(),
					MatchType = (EStrMatchType)Enum.Parse(typeof(EStrMatchType), (string)xc.Attribute("MatchType")),
					NotExist = (bool)xc.Attribute("NotExist"),
					RegExp = (bool)xc.Attribute("RegExp"),
					Text = (string)xc.Attribute("Text") ?? "",
				};
				// Nested Condition elements are read beneath the node returned by `Add`, which
				// rebuilds the tree that `writeConditions` flattened.
				readConditions(xc, parent.Add(new STreeElement(c)));
			}
		}
	}
}
