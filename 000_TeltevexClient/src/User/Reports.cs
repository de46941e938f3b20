using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace Teltevex.Client.User
{
	/// <summary>
	/// A report variable changed by the back office.
	/// </summary>
	public delegate void VariableUpdate(string NewName, string NewValue);

	/// <summary>
	/// Report variables (a value and its choices) and play counts, kept in Reports.xml in the data
	/// folder. They work before Start; Start lets the back office set variables, and SendReports
	/// hands it the counts.
	/// </summary>
	public static class Reports
	{
		private class Variable
		{
			public string Value;
			public string[] Choices;
		}

		private static readonly object MyLock = new object();
		private static readonly Dictionary<string, Variable> MyVariables = new Dictionary<string, Variable>();
		// Play counts by group, then by value.
		private static readonly Dictionary<string, Dictionary<string, int>> MyCounts = new Dictionary<string, Dictionary<string, int>>();
		private static UserClient MyUser = null;

		public static event VariableUpdate OnVariableUpdate;

		internal static string ReportsFile { get { return AppSettings.DataFolder + "Reports.xml"; } }

		static Reports()
		{
			try
			{
				if (!File.Exists(ReportsFile)) return;
				XmlDocument X = new XmlDocument();
				X.Load(ReportsFile);
				foreach (XmlElement E in X.DocumentElement.GetElementsByTagName("variable"))
				{
					List<string> Choices = new List<string>();
					foreach (XmlElement C in E.GetElementsByTagName("choice")) Choices.Add(C.InnerText);
					MyVariables[E.GetAttribute("name")] = new Variable { Value = E.HasAttribute("value") ? E.GetAttribute("value") : null, Choices = Choices.ToArray() };
				}
				foreach (XmlElement E in X.DocumentElement.GetElementsByTagName("count"))
				{
					Add(E.GetAttribute("group"), E.GetAttribute("value"), int.Parse(E.GetAttribute("count")));
				}
			}
			catch (Exception Ex)
			{
				Errors.AddError("Load Reports", Ex.Message, false);
			}
		}

		/// <summary>
		/// Lets the back office set variables through its "variable" command.
		/// </summary>
		public static void Start(UserClient User)
		{
			MyUser = User;
			User.OnCustomCommand += new CustomCommandEventHandler(User_OnCustomCommand);
		}

		/// <summary>
		/// Handles &lt;variable name=".." value=".."/&gt;: sets it and raises OnVariableUpdate.
		/// </summary>
		private static bool User_OnCustomCommand(string Title, XmlNode Details)
		{
			if (Title.ToLower() != "variable" || Details.Attributes == null || Details.Attributes["name"] == null) return false;
			string Name = Details.Attributes["name"].Value;
			string Value = Details.Attributes["value"] == null ? null : Details.Attributes["value"].Value;
			string[] Choices = null;
			lock (MyLock)
			{
				Variable Old;
				if (MyVariables.TryGetValue(Name, out Old)) Choices = Old.Choices;
			}
			SetVariable(Name, Value, Choices);
			if (OnVariableUpdate != null) OnVariableUpdate(Name, Value);
			return true;
		}

		/// <summary>
		/// The variable's value, or null when it is not set.
		/// </summary>
		public static string GetVariable(string Name)
		{
			lock (MyLock)
			{
				Variable V;
				return MyVariables.TryGetValue(Name, out V) ? V.Value : null;
			}
		}

		/// <summary>
		/// Sets the variable's value (null for none) and the choices the back office offers.
		/// </summary>
		public static void SetVariable(string Name, string Value, string[] Choices)
		{
			lock (MyLock)
			{
				MyVariables[Name] = new Variable { Value = Value, Choices = Choices ?? new string[0] };
			}
			Save();
		}

		/// <summary>
		/// Adds one play of Value in Group.
		/// </summary>
		public static void Count(string Group, string Value)
		{
			lock (MyLock) { Add(Group ?? "", Value ?? "", 1); }
			Save();
		}

		public static void Count(string Value)
		{
			Count("", Value);
		}

		private static void Add(string Group, string Value, int Plays)
		{
			Dictionary<string, int> Values;
			if (!MyCounts.TryGetValue(Group, out Values)) MyCounts[Group] = Values = new Dictionary<string, int>();
			int Old;
			Values.TryGetValue(Value, out Old);
			if (Old + Plays == 0) Values.Remove(Value); else Values[Value] = Old + Plays;
			if (Values.Count == 0) MyCounts.Remove(Group);
		}

		/// <summary>
		/// Writes the variables and counts to Reports.xml.
		/// </summary>
		public static void Save()
		{
			StringBuilder S = new StringBuilder("<reports>\r\n");
			lock (MyLock)
			{
				foreach (KeyValuePair<string, Variable> V in MyVariables)
				{
					S.Append("\t<variable name=\"" + Tools.XmlEncode(V.Key) + "\"");
					if (V.Value.Value != null) S.Append(" value=\"" + Tools.XmlEncode(V.Value.Value) + "\"");
					S.Append(">");
					foreach (string C in V.Value.Choices) S.Append("<choice>" + Tools.XmlEncode(C) + "</choice>");
					S.Append("</variable>\r\n");
				}
				S.Append(CountsXml(MyCounts));
				S.Append("</reports>\r\n");
				File.WriteAllText(ReportsFile, S.ToString());
			}
		}

		private static string CountsXml(Dictionary<string, Dictionary<string, int>> Counts)
		{
			StringBuilder S = new StringBuilder();
			foreach (KeyValuePair<string, Dictionary<string, int>> G in Counts)
			{
				foreach (KeyValuePair<string, int> C in G.Value)
				{
					S.Append("\t<count group=\"" + Tools.XmlEncode(G.Key) + "\" value=\"" + Tools.XmlEncode(C.Key) + "\" count=\"" + C.Value + "\"/>\r\n");
				}
			}
			return S.ToString();
		}

		/// <summary>
		/// Hands the counts to the back office when started and logged in; those sent are cleared
		/// once it accepts them.
		/// </summary>
		public static void SendReports()
		{
			if (MyUser == null || !MyUser.IsLoggedIn) return;
			Dictionary<string, Dictionary<string, int>> Sent = new Dictionary<string, Dictionary<string, int>>();
			lock (MyLock)
			{
				foreach (KeyValuePair<string, Dictionary<string, int>> G in MyCounts) Sent[G.Key] = new Dictionary<string, int>(G.Value);
			}
			if (Sent.Count == 0) return;
			string Xml = "<report program=\"" + Tools.XmlEncode(AppSettings.AppName) + "\" time=\"" + DateTime.Now.DateTimeToString() + "\">\r\n" + CountsXml(Sent) + "</report>\r\n";
			if (!MyUser.SendReport(Xml)) return;
			lock (MyLock)
			{
				foreach (KeyValuePair<string, Dictionary<string, int>> G in Sent)
				{
					foreach (KeyValuePair<string, int> C in G.Value) Add(G.Key, C.Key, -C.Value);
				}
			}
			Save();
		}
	}
}
