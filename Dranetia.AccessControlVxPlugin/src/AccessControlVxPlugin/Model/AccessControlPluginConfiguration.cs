/*
 * Holds the plugin's stored settings and raises PropertyChanged whenever the settings object, the
 * load flag or the Id is replaced. ParseDataObject builds an instance from a VxObject: Json.NET
 * deserializes its Data string, then the object's Id is copied on. AccessControlConfiguration
 * raises no change events of its own, so editing its members notifies nobody; only assigning a new
 * instance does.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using Newtonsoft.Json;
using Dranetia.AccessControlVxPlugin.Services.VxSdk.Types;

namespace Dranetia.AccessControlVxPlugin.Model
{
	public class AccessControlPluginConfiguration : INotifyPropertyChanged
	{
		private AccessControlConfiguration _accessControlConfig = new AccessControlConfiguration();
		public event PropertyChangedEventHandler PropertyChanged;

		public AccessControlConfiguration AccessControlConfiguration
		{
			get { return _accessControlConfig; }
			set
			{
				// The comparison is by reference, because the class does not override equality.
				// Assigning a new instance with equal contents still raises the event.
				if (_accessControlConfig != value)
				{
					_accessControlConfig = value;
					OnPropertyChanged(new PropertyChangedEventArgs("AccessControlConfiguration"));
				}
			}
		}

		private bool _loaded;

		public bool Loaded
		{
			get { return _loaded; }
			set
			{
				if (_loaded != value)
				{
					_loaded = value;
					OnPropertyChanged(new PropertyChangedEventArgs("Loaded"));
				}
			}
		}

		private String _id;
		public String Id
		{
			get { return _id; }
			set
			{
				if (_id != value)
				{
					_id = value;
					OnPropertyChanged(new PropertyChangedEventArgs("Id"));
				}
			}
		}

		/// <summary>
		/// Returns null when the input is null or when anything inside the try throws; the
		/// exception is swallowed without logging. For example, if Data is the JSON text null,
		/// deserializing yields null, so setting Id throws NullReferenceException and the method
		/// returns null.
		/// </summary>
		public static AccessControlPluginConfiguration ParseDataObject(VxObject serDataObject)
		{
			AccessControlPluginConfiguration retObj = null;
			if (serDataObject == null)
			{
				Trace.WriteLine($"AccessControlPluginConfiguration.ParseDataObject: null serDataObject");
				return null;
			}

			try
			{
				retObj = JsonConvert.DeserializeObject<AccessControlPluginConfiguration>(serDataObject.Data);
				retObj.Id = serDataObject.Id;
			}
			catch (Exception)
			{

			}

			return retObj;
		}

		/// <summary>
		/// The handler is copied to a local first, so a subscriber removed on another thread
		/// between the null check and the call cannot cause a null invocation.
		/// </summary>
		public void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
	}

	public class AccessControlConfiguration
	{
		public string IPAddress { get; set; }
		public int Port { get; set; }
		public bool UseSSL { get; set; }
		public bool AutoSelectEvents { get; set; }
		public bool FilterOnManufacturer { get; set; }
		public bool FilterOnAccessPoints { get; set; }
		public bool FilterOnUser { get; set; }
		public bool SelectUserOnEventSelection { get; set; }
		public string PropertyFilter { get; set; }
		public List<AccessControlSystem> AccessControlList { get; set; }
	}
}
