// Stand-in for the mod loader (BepInEx, BepInEx.Configuration, BepInEx.Logging): not the loader,
// only what a plugin reads of it. Settings live for real in BepInEx/config/<plugin guid>.cfg under
// the working folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin : Attribute
	{
		public BepInPlugin(string GUID, string Name, string Version) => this.GUID = GUID;

		public string GUID { get; }
	}

	public abstract class BaseUnityPlugin : MonoBehaviour
	{
		protected BaseUnityPlugin()
		{
			BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
			Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
		}

		protected ManualLogSource Logger { get; } = new ManualLogSource();

		public ConfigFile Config { get; }
	}
}

namespace BepInEx.Logging
{
	public class ManualLogSource
	{
	}
}

namespace BepInEx.Configuration
{
	public class ConfigEntry<T>
	{
		public T Value { get; set; }
	}

	/// <summary>
	/// Bind takes the value written in the file, or else the default; the file is then written with
	/// every bound entry under its [section], its description as a comment above Key = Value.
	/// </summary>
	public class ConfigFile
	{
		private readonly string _path;
		private readonly Dictionary<(string, string), string> _written = new Dictionary<(string, string), string>();
		private readonly List<(string Section, string Key, string Description, Func<object> Value)> _bound =
			new List<(string, string, string, Func<object>)>();

		public ConfigFile(string path)
		{
			_path = path;
			if (!File.Exists(path)) return;
			string section = "";
			foreach (string line in File.ReadAllLines(path).Select(line => line.Trim()))
			{
				int equals = line.IndexOf('=');
				if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
				else if (!line.StartsWith("#") && equals > 0)
					_written[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
			}
		}

		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
		{
			var entry = new ConfigEntry<T> { Value = defaultValue };
			if (_written.TryGetValue((section, key), out string text))
				try
				{
					entry.Value = (T)(typeof(T).IsEnum ? Enum.Parse(typeof(T), text, true) : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture));
				}
				catch (FormatException) { }
				catch (ArgumentException) { }
			_bound.Add((section, key, description, () => entry.Value));
			Save();
			return entry;
		}

		private void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(_path));
			using var writer = new StreamWriter(_path);
			foreach (var group in _bound.GroupBy(bound => bound.Section))
			{
				writer.WriteLine($"[{group.Key}]");
				foreach (var bound in group) writer.WriteLine($"\n## {bound.Description}\n{bound.Key} = {bound.Value()}");
				writer.WriteLine();
			}
		}
	}
}
