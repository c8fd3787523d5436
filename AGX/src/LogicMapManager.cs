using System;
using System.Collections.Generic;

namespace AGX
{
	public class LogicMapManager
	{
		/// <summary>
		/// All values are stored as strings; integer helpers convert on each access.
		/// </summary>
		Dictionary<string, string> LogicMap = new Dictionary<string, string>();
		private static readonly LogicMapManager _instance = new LogicMapManager(); 

		public void Set(string key, string val)
		{
			LogicMap[key] = val;
		}
		/// <summary>
		/// A missing key starts at 1, as if it were 0 before.
		/// </summary>
		public void Inc(string key)
		{
			if (LogicMap.ContainsKey(key) == false)
			{
				LogicMap[key] = "1";
				return;
			}
			// Throws if the stored value isn't an integer string.
			LogicMap[key] = ((GetInt(key) + 1).ToString());

		}
		public void Dec(string key)
		{
			if (LogicMap.ContainsKey(key) == false)
			{
				LogicMap[key] = "-1";
				return;
			}
			LogicMap[key] = ((GetInt(key) - 1).ToString());

		}
		public void Set (string key, int val)
		{
			LogicMap[key] = val.ToString();
		}

		/// <summary>
		/// Throws if the key is missing or the value isn't an integer.
		/// </summary>
		public int GetInt(string key)
		{
			return Convert.ToInt32(LogicMap[key]);
		}

		public string GetString(string key)
		{
			return LogicMap[key];
		}
		public static LogicMapManager Instance { get { return _instance; } } 
	}
}
