// Stand-in for the Lunar console plug-in's terminal: finds the [CCommand] classes, parses a typed line (quoted arguments, -short/--long options) and runs the Execute overload the arguments fit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace LunarPlugin
{
	public static class Lunar
	{
		private static TextWriter output;
		private static Dictionary<string, Type> commands;

		// Where commands print; standard output unless set.
		public static TextWriter Output
		{
			get { return output ?? System.Console.Out; }
			set { output = value; }
		}

		internal static void PrintError(string message)
		{
			Output.WriteLine("error: " + message);
		}

		// Runs one typed line; false when nothing ran (empty line, unknown command, bad arguments).
		public static bool Execute(string line)
		{
			List<bool> quoted;
			List<string> tokens = Tokenize(line ?? string.Empty, out quoted);
			if (tokens.Count == 0)
			{
				return false;
			}
			string name = tokens[0];
			Type type;
			if (!Commands.TryGetValue(name, out type))
			{
				PrintError(name + ": command not found");
				return false;
			}
			CCommand command = (CCommand)Activator.CreateInstance(type, true);
			command.Name = name;
			if (!command.IsAvailable)
			{
				PrintError(name + ": available in play mode only");
				return false;
			}
			List<string> args = new List<string>();
			for (int i = 1; i < tokens.Count; i++)
			{
				string token = tokens[i];
				if (quoted[i] || token.Length < 2 || token[0] != '-' || char.IsDigit(token[1]) || token[1] == '.')
				{
					args.Add(token);
					continue;
				}
				bool isLong = token.StartsWith("--");
				string key = token.Substring(isLong ? 2 : 1);
				FieldInfo field = FindOption(type, key, isLong);
				if (field == null)
				{
					PrintError(name + ": unknown option " + token);
					return false;
				}
				object value = true;
				if (field.FieldType != typeof(bool) && (i + 1 >= tokens.Count || !TryConvert(tokens[++i], field.FieldType, out value)))
				{
					PrintError(name + ": option " + token + " needs a " + field.FieldType.Name + " value");
					return false;
				}
				field.SetValue(command, value);
			}
			foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
			{
				object[] values;
				if (method.Name == "Execute" && TryBind(method.GetParameters(), args, out values))
				{
					try
					{
						method.Invoke(command, values);
					}
					catch (TargetInvocationException e)
					{
						PrintError(name + ": " + e.InnerException.GetType().Name + ": " + e.InnerException.Message);
					}
					return true;
				}
			}
			PrintError(name + ": wrong arguments");
			foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
			{
				if (method.Name == "Execute")
				{
					StringBuilder usage = new StringBuilder("usage: " + name);
					foreach (ParameterInfo p in method.GetParameters())
					{
						usage.Append(" <" + p.Name + ":" + p.ParameterType.Name + ">");
					}
					Output.WriteLine(usage.ToString());
				}
			}
			return false;
		}

		private static Dictionary<string, Type> Commands
		{
			get
			{
				if (commands == null)
				{
					commands = new Dictionary<string, Type>();
					foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
					{
						Type[] types;
						try
						{
							types = assembly.GetTypes();
						}
						catch (ReflectionTypeLoadException e)
						{
							types = e.Types;
						}
						foreach (Type t in types)
						{
							if (t == null || t.IsAbstract || !typeof(CCommand).IsAssignableFrom(t))
							{
								continue;
							}
							CCommandAttribute attr = (CCommandAttribute)Attribute.GetCustomAttribute(t, typeof(CCommandAttribute));
							if (attr != null && !commands.ContainsKey(attr.Name))
							{
								commands.Add(attr.Name, t);
							}
						}
					}
				}
				return commands;
			}
		}

		private static List<string> Tokenize(string line, out List<bool> quoted)
		{
			List<string> tokens = new List<string>();
			quoted = new List<bool>();
			StringBuilder current = new StringBuilder();
			bool inToken = false;
			bool wasQuoted = false;
			char quote = '\0';
			foreach (char c in line)
			{
				if (quote != '\0')
				{
					if (c == quote)
					{
						quote = '\0';
					}
					else
					{
						current.Append(c);
					}
				}
				else if (c == '"' || c == '\'')
				{
					quote = c;
					inToken = true;
					wasQuoted = true;
				}
				else if (char.IsWhiteSpace(c))
				{
					if (inToken)
					{
						tokens.Add(current.ToString());
						quoted.Add(wasQuoted);
						current.Length = 0;
						inToken = false;
						wasQuoted = false;
					}
				}
				else
				{
					current.Append(c);
					inToken = true;
				}
			}
			if (inToken)
			{
				tokens.Add(current.ToString());
				quoted.Add(wasQuoted);
			}
			return tokens;
		}

		private static FieldInfo FindOption(Type type, string key, bool isLong)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					CCommandOptionAttribute option = (CCommandOptionAttribute)Attribute.GetCustomAttribute(field, typeof(CCommandOptionAttribute));
					if (option != null && key == (isLong ? option.Name ?? field.Name : option.ShortName))
					{
						return field;
					}
				}
			}
			return null;
		}

		private static bool TryBind(ParameterInfo[] parameters, List<string> args, out object[] values)
		{
			values = new object[parameters.Length];
			int next = 0;
			for (int i = 0; i < parameters.Length; i++)
			{
				Type t = parameters[i].ParameterType;
				if (t.IsArray && i == parameters.Length - 1)
				{
					Array rest = Array.CreateInstance(t.GetElementType(), args.Count - next);
					for (int j = 0; j < rest.Length; j++)
					{
						object item;
						if (!TryConvert(args[next + j], t.GetElementType(), out item))
						{
							return false;
						}
						rest.SetValue(item, j);
					}
					values[i] = rest;
					next = args.Count;
					continue;
				}
				int count = t == typeof(Vector3) ? 3 : t == typeof(Vector2) ? 2 : 1;
				if (next + count > args.Count)
				{
					if (!parameters[i].HasDefaultValue)
					{
						return false;
					}
					values[i] = parameters[i].DefaultValue;
					continue;
				}
				if (count > 1)
				{
					float[] xyz = new float[3];
					for (int j = 0; j < count; j++)
					{
						object f;
						if (!TryConvert(args[next + j], typeof(float), out f))
						{
							return false;
						}
						xyz[j] = (float)f;
					}
					values[i] = count == 3 ? (object)new Vector3(xyz[0], xyz[1], xyz[2]) : new Vector2(xyz[0], xyz[1]);
				}
				else if (!TryConvert(args[next], t, out values[i]))
				{
					return false;
				}
				next += count;
			}
			return next == args.Count;
		}

		private static bool TryConvert(string text, Type type, out object value)
		{
			value = null;
			if (type == typeof(string))
			{
				value = text;
				return true;
			}
			if (type == typeof(int))
			{
				int i;
				bool ok = int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out i);
				value = i;
				return ok;
			}
			if (type == typeof(float))
			{
				float f;
				bool ok = float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out f);
				value = f;
				return ok;
			}
			if (type == typeof(bool))
			{
				bool b;
				bool ok = bool.TryParse(text, out b) || text == "1" || text == "0";
				value = ok && (b || text == "1");
				return ok;
			}
			if (type.IsEnum)
			{
				foreach (string enumName in Enum.GetNames(type))
				{
					if (string.Equals(enumName, text, StringComparison.OrdinalIgnoreCase))
					{
						value = Enum.Parse(type, enumName);
						return true;
					}
				}
			}
			return false;
		}
	}
}
