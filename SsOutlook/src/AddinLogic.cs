using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Seal.Slogger;
using Sealed;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace SsOutlook
{
	/// <summary>
	/// Common logic of an Outlook add-in: its names and folders, log, translation and the Outlook
	/// objects it was started with.
	/// </summary>
	public class AddinLogic
	{
		public static TextWriter LocalLog { get; set; } = Console.Error;

		public SscLogger Logger { get; private set; }
		public Assembly AddinAssembly { get; private set; }
		public string AddinCompany { get; private set; }
		public string AddinFileNode { get; private set; }
		public string AppDataPath { get; private set; }
		public string Title { get; set; }
		public ApplicationWrapper OutlookApplication { get; private set; }
		public Outlook.NameSpace OutlookSession { get; private set; }
		public Dictionary<string, string> LanguageTranslator { get; private set; }

		/// <summary>
		/// The company and file node come from the add-in's assembly; the data folder is
		/// &lt;AppData&gt;\&lt;company&gt;, created when absent.
		/// </summary>
		public AddinLogic(Assembly assembly)
		{
			AddinAssembly = assembly;
			AddinFileNode = assembly.GetName().Name;
			var company = assembly.GetCustomAttribute<AssemblyCompanyAttribute>();
			AddinCompany = (company == null || string.IsNullOrEmpty(company.Company)) ? AddinFileNode : company.Company;
			AppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AddinCompany);
			Directory.CreateDirectory(AppDataPath);
			Logger = new SscLogger(Path.Combine(AppDataPath, AddinFileNode + ".log"));
			Title = AddinFileNode;
		}

		public void onStartup(Outlook.Application application)
		{
			OutlookApplication = CreateApplicationWrapper(application);
			OutlookSession = application.GetNamespace("MAPI");
			TraceLog(AddinFileNode + " startup");
		}

		protected virtual ApplicationWrapper CreateApplicationWrapper(Outlook.Application application)
		{
			return new ApplicationWrapper(this, application);
		}

		public virtual void onQuit()
		{
			OutlookSession = null;
		}

		/// <summary>
		/// The user interface language, as Outlook reports it through the current UI culture.
		/// </summary>
		public uint getLcid()
		{
			return (uint)CultureInfo.CurrentUICulture.LCID;
		}

		public virtual void InitializeLogic(uint lcid, string translate_filepath = null)
		{
			if (!string.IsNullOrEmpty(translate_filepath) && File.Exists(translate_filepath))
			{
				using (var reader = new StreamReader(translate_filepath))
				{
					SetTranslator(lcid, reader);
				}
			}
		}

		/// <summary>
		/// Reads "key=value" lines; blank lines and lines starting with '#' are skipped.
		/// </summary>
		public void SetTranslator(uint lcid, StreamReader reader)
		{
			var translator = new Dictionary<string, string>();
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				int n = line.IndexOf('=');
				if (line.StartsWith("#") || n <= 0)
					continue;
				translator[line.Substring(0, n).Trim()] = line.Substring(n + 1).Trim();
			}
			LanguageTranslator = translator;
		}

		/// <summary>
		/// The translation of key, or key itself when there is none.
		/// </summary>
		public string tr(string key)
		{
			string text;
			if (LanguageTranslator != null && LanguageTranslator.TryGetValue(key, out text))
				return text;
			return key;
		}

		public void ErrorLog(string msg)
		{
			Logger.put(msg, ELogLevel.OK);
		}

		public void TraceLog(string msg)
		{
			Logger.put(msg, ELogLevel.INFO);
		}

		public void DebugLog(string msg)
		{
			Logger.put(msg, ELogLevel.DETAIL);
		}
	}

	public delegate void LicenseChangedEventHandler(ELicenseType type, Sealed.Sealed.ELicenseCondition condition);

	/// <summary>
	/// An add-in whose use depends on its licence; the events tell when the licence state is
	/// known and when it changes.
	/// </summary>
	public class LicensedAddinLogic : AddinLogic
	{
		public event EventHandler<SealedEventArgs> OnLicenseInitialized;
		public event LicenseChangedEventHandler OnLicenseChanged;
		public event EventHandler<SealedEventArgs> OnInformationChanged;

		public Sealed.Sealed LicenseInspector { get; private set; }
		private Sealed.Sealed.ELicenseCondition lastCondition = Sealed.Sealed.ELicenseCondition.Unchecked;

		public LicensedAddinLogic(Assembly assembly) : base(assembly)
		{
		}

		public void InitializeLicenseInspector()
		{
			LicenseInspector = new Sealed.Sealed(AddinFileNode);
			OnLicenseInitialized?.Invoke(this, new SealedEventArgs(new LicenseInfo()));
		}

		/// <summary>
		/// Asks the inspector; a condition other than the last one raises OnLicenseChanged and
		/// OnInformationChanged.
		/// </summary>
		public LicenseInfo CheckLicense()
		{
			var info = new LicenseInfo();
			var condition = LicenseInspector.Check(ref info);
			if (condition != lastCondition)
			{
				lastCondition = condition;
				var type = info.RunType < ELicenseRunType.Registered ? ELicenseType.Unregistered : ELicenseType.Registered;
				OnLicenseChanged?.Invoke(type, condition);
				OnInformationChanged?.Invoke(this, new SealedEventArgs(info));
			}
			return info;
		}
	}

	/// <summary>
	/// Holds Outlook's Application for the logic and hands Outlook's Quit to logic.onQuit().
	/// </summary>
	public class ApplicationWrapper
	{
		public Outlook.Application Application { get; private set; }

		public ApplicationWrapper(AddinLogic logic, Outlook.Application application)
		{
			Application = application;
			((Outlook.ApplicationEvents_11_Event)application).Quit += logic.onQuit;
		}

		public object ActiveWindow()
		{
			return Application.ActiveWindow();
		}
	}

	/// <summary>
	/// The window handle of an Outlook window. Reaching it needs user32, which this platform does
	/// not have, so the handle is IntPtr.Zero and dialogs get no owner.
	/// </summary>
	public class OfficeWin32Window : IWin32Window
	{
		public IntPtr Handle { get; private set; }

		public OfficeWin32Window(object window)
		{
			Handle = IntPtr.Zero;
		}
	}

	public class WindowWrapper : IWin32Window
	{
		public IntPtr Handle { get; private set; }

		public WindowWrapper(IntPtr handle)
		{
			Handle = handle;
		}
	}
}
