/*
 * Supplies report plugins and persists tree set items. ReportPluginManager is a lazily created
 * singleton that loads ISPAReport plugins through PluginLoader once, caches them, and also offers
 * lookups by id. OutputSettings holds a driver id with custom key/value settings.
 * TreeSetItemManager reads and writes a List<TreeSetItem> as XML, and seeds a missing file from a
 * template.
 */
using System.Collections.Generic;
using System.Linq;
using PluginManager;
using SPACommon;
using System.Xml.Serialization;
using System.IO;

namespace SPAInternal.Objects
{
	/// <summary>
	/// A Singleton class providing list of report plugin instances.
	/// </summary>
	public sealed class ReportPluginManager
	{
		/// <summary>
		/// Null until GetReportList first runs; it is not reassigned after that, so every later
		/// caller shares the same list.
		/// </summary>
		private List<ISPAReport> reportList;
		private static ReportPluginManager instance = null;
		private static readonly object lockObject = new object();
		/// <summary>
		/// The instance is created inside the lock so that concurrent first callers cannot build
		/// two managers; every later call still takes the lock.
		/// </summary>
		public static ReportPluginManager Instance
		{
			get
			{
				lock (lockObject)
				{
					if (instance == null)
						instance = new ReportPluginManager();
					return instance;
				}
			}
		}

		/// <summary>
		/// Load list of report plugins.
		/// </summary>
		public List<ISPAReport> GetReportList()
		{
			lock (lockObject)
			{
				if (reportList == null)
				{
					reportList = new List<ISPAReport>();
					PluginLoader loader = new PluginLoader();
					// The loaded list replaces the empty placeholder, so the cache holds exactly
					// what PluginLoader returned.
					reportList = loader.GetPluginList<ISPAReport>(typeof(ISPAReport));
				}
				return reportList;
			}
		}

		/// <summary>
		/// Create new instance of report given its id.
		/// </summary>
		public ISPAReport GetReportInstance(string id)
		{
			PluginLoader loader = new PluginLoader();
			// Uses a new loader instead of the cached list and leaves the cache untouched.
			// ToDictionary throws ArgumentException if two plugins share an Id.
			Dictionary<string, ISPAReport> reportsById = loader.GetPluginList<ISPAReport>(typeof(ISPAReport)).ToDictionary(p => p.Id);
			if (reportsById.ContainsKey(id))
				return reportsById[id];
			return null;
		}

		/// <summary>
		/// Get single instance of report. Not suitable to obtain multiple instances.
		/// </summary>
		public ISPAReport GetReport(string id)
		{
			if (reportList == null)
				GetReportList();

			// Looks ids up in the cached list, so repeated calls with the same id return the same
			// object; duplicate Ids throw as in GetReportInstance.
			Dictionary<string, ISPAReport> reportsById = GetReportList().ToDictionary(p => p.Id, p => p);
			if (reportsById.ContainsKey(id))
				return reportsById[id];
			return null;
		}
	}

	/// <summary>
	/// Settings for analysis output.
	/// </summary>
	public class OutputSettings
	{
		private SerializableDictionary<string, string> customSettings;
		public string DriverId { get; set; }
		/// <summary>
		/// The getter creates an empty dictionary on demand, so it never returns null, even after
		/// null has been assigned.
		/// </summary>
		public SerializableDictionary<string, string> CustomSettings { get { if (customSettings == null) customSettings = new SerializableDictionary<string, string>(); return customSettings; } set { customSettings = value; } }
	}

	public class TreeSetItemManager
	{
		private object lockObject = new object();

		/// <summary>
		/// LoadTreeItems from xml file
		/// </summary>
		public List<TreeSetItem> LoadTreeItems(string fileName)
		{
			List<TreeSetItem> items = new List<TreeSetItem>();
			XmlSerializer serializer;

			try
			{

				if (!File.Exists(fileName))
				{
					// When the file is missing, the bundled template is copied into the app data
					// folder as ItemSet.xml, and that copy is read in place of fileName. File.Copy
					// throws IOException if the target already exists.
					string srcItemFileName = Path.Combine(SPAInternal.Win32Helper.GetSPALocation(), "Copy of ItemSet.xml");

					string targetItemFileName = Path.Combine(SPACommon.Globals.AppDataFolder, "ItemSet.xml");
					File.Copy(srcItemFileName, targetItemFileName);
					fileName = targetItemFileName;
				}

				// The lock belongs to this instance, so it only serializes loads and saves made
				// through the same manager.
				lock (lockObject)
				{
					using (TextReader textReader = new StreamReader(fileName))
					{
						serializer = new XmlSerializer(typeof(List<TreeSetItem>));
						items = (List<TreeSetItem>)serializer.Deserialize(textReader);
					}
				}
			}
			catch (FileNotFoundException)
			{
				throw;
			}
			return items;
		}

		/// <summary>
		/// SaveTreeItems to xml file
		/// </summary>
		public void SaveTreeItems(List<TreeSetItem> items, string fileName)
		{
			XmlSerializer serializer;
			lock (lockObject)
			{
				// StreamWriter replaces any existing content at fileName with the serialized list.
				using (TextWriter textWriter = new StreamWriter(fileName))
				{
					serializer = new XmlSerializer(typeof(List<TreeSetItem>));
					serializer.Serialize(textWriter, items);
				}
			}
		}
	}
}
