// The engine's part of the game: the scene, the stand-in servers, the frames and the commands read from standard input.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class HostSession
{
	public const float FrameTime = 1.0f / 30.0f;

	private readonly string m_dataFolder;
	private readonly TextWriter m_out;

	public bool Ended { get; private set; }
	public Scene Scene { get; private set; }

	public HostSession(string dataFolder, TextWriter output = null)
	{
		m_dataFolder = Path.GetFullPath(string.IsNullOrEmpty(dataFolder) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "wordgame") : dataFolder);
		m_out = output ?? Console.Out;
	}

	public void Start()
	{
		EngineHost.Reset();
		ClearStaticEvents();
		EngineHost.DataPath = Path.Combine(m_dataFolder, "data");
		EngineHost.CachePath = Path.Combine(m_dataFolder, "cache");
		EngineHost.ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
		Directory.CreateDirectory(EngineHost.DataPath);
		Directory.CreateDirectory(EngineHost.CachePath);
		// The game's relative file paths (the watch games folder) are in its data folder, as in the app's own folder.
		Directory.SetCurrentDirectory(EngineHost.DataPath);
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		Animator.TriggerSet += OnTriggerSet;
		Scene = new Scene(m_dataFolder);
		Scene.Build();
		// The screens start in the scene's first frame (the main menu at its first entry); the main flow then shows one at a time.
		RunFrames(1, FrameTime);
		Scene.ShowScreen(null);
		RunFrames(29, FrameTime);
	}

	// A start is a new process to the game: the static events of the game, framework and plug-ins lose the subscribers of an
	// earlier start in this process.
	private static void ClearStaticEvents()
	{
		foreach (Type type in new[] { typeof(GameController), typeof(MelriLor.FenbeLio.FenbeLioManager), typeof(GoogleIABManager) }.SelectMany(t => t.Assembly.GetTypes()))
		{
			foreach (EventInfo e in type.ContainsGenericParameters ? new EventInfo[0] : type.GetEvents(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			{
				FieldInfo field = type.GetField(e.Name, BindingFlags.Static | BindingFlags.NonPublic);
				if (field != null)
				{
					field.SetValue(null, null);
				}
			}
		}
	}

	public void Stop()
	{
		Animator.TriggerSet -= OnTriggerSet;
		if (Scene != null)
		{
			Scene.Stop();
		}
		Ended = true;
	}

	private void OnTriggerSet(Animator animator, string trigger)
	{
		if (Scene != null && animator == Scene.MainFlow)
		{
			m_out.WriteLine("trigger: " + trigger);
			if (trigger == "mainMenu_to_quitPopup")
			{
				Scene.ShowScreen("QuitPopup");
			}
		}
	}

	public void RunFrames(int count, float seconds)
	{
		for (int i = 0; i < count && !Ended; i++)
		{
			EngineHost.RunFrame(seconds);
			if (EngineHost.QuitRequested)
			{
				m_out.WriteLine("quit");
				Ended = true;
			}
		}
	}

	public void Execute(string line)
	{
		string[] words = line.Trim().Split(new[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0 || words[0].StartsWith("#"))
		{
			return;
		}
		try
		{
			switch (words[0])
			{
			case "send":
				if (words.Length < 3)
				{
					throw new ArgumentException("usage: send <path> <method> [arg]");
				}
				Scene.ShowWindow(words[1], words[2]);
				Send(words[1], words[2], words.Length > 3 ? words[3] : null);
				RunFrames(1, FrameTime);
				break;
			case "frames":
				RunFrames(int.Parse(words[1], CultureInfo.InvariantCulture), words.Length > 2 ? float.Parse(words[2], CultureInfo.InvariantCulture) : FrameTime);
				break;
			case "key":
				EngineHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
				RunFrames(1, FrameTime);
				break;
			case "pointer":
				// pointer <x> <y> holds the touch at that screen point; pointer up lifts it.
				EngineHost.SetPointer(words[1] == "up" ? Input.mousePosition : new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture), 0), words[1] != "up");
				RunFrames(1, FrameTime);
				break;
			case "click":
				// click <path> taps the button there: its onClick listeners run.
				if (!UnityEngine.EventSystems.ExecuteEvents.Execute(Find(words[1]), null, UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler))
				{
					throw new ArgumentException("nothing to click at " + words[1]);
				}
				RunFrames(1, FrameTime);
				break;
			case "type":
				// type <path> <text> fills the input field there.
				TypeText(Find(words[1]), string.Join(" ", words.Skip(2)));
				RunFrames(1, FrameTime);
				break;
			case "net":
				Application.internetReachability = words[1] == "off" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
				RunFrames(1, FrameTime);
				break;
			case "show":
				m_out.Write(Show(words.Length > 1 ? words[1] : null));
				break;
			case "quit":
				Ended = true;
				break;
			default:
				throw new ArgumentException("unknown command: " + words[0]);
			}
		}
		catch (Exception e)
		{
			m_out.WriteLine("error: " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException.Message : e.Message));
		}
	}

	// Finds an object by slash path from a root object, without making placeholders.
	public static GameObject Find(string path)
	{
		string[] names = path.Trim('/').Split('/');
		Transform current = null;
		foreach (GameObject root in EngineHost.Roots)
		{
			if (root.name == names[0])
			{
				current = root.transform;
				break;
			}
		}
		for (int i = 1; i < names.Length && current != null; i++)
		{
			// "name#n" is the n-th (from 0) of the children with that name.
			int hash = names[i].LastIndexOf('#');
			int skip = 0;
			string name = hash > 0 && int.TryParse(names[i].Substring(hash + 1), out skip) ? names[i].Substring(0, hash) : names[i];
			Transform next = null;
			for (int c = 0; c < current.childCount && next == null; c++)
			{
				if (current.GetChild(c).name == name && skip-- == 0)
				{
					next = current.GetChild(c);
				}
			}
			current = next;
		}
		if (current == null)
		{
			throw new ArgumentException("no object at " + path);
		}
		return current.gameObject;
	}

	public void Send(string path, string method, string argument)
	{
		GameObject target = Find(path);
		MethodInfo found = target.GetComponents<MonoBehaviour>()
			.SelectMany(c => c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			.FirstOrDefault(m => m.Name == method && m.GetParameters().Length == (argument == null ? 0 : 1));
		if (found == null)
		{
			throw new ArgumentException("no method " + method + (argument == null ? "()" : "(arg)") + " on " + path);
		}
		if (argument == null)
		{
			target.SendMessage(method, SendMessageOptions.RequireReceiver);
			return;
		}
		Type type = found.GetParameters()[0].ParameterType;
		object value = type.IsEnum ? Enum.Parse(type, argument, true) : type == typeof(string) || type == typeof(object) ? argument : Convert.ChangeType(argument, type, CultureInfo.InvariantCulture);
		target.SendMessage(method, value, SendMessageOptions.RequireReceiver);
	}

	// Types into the input field there (a placeholder gets the field its scene would have); the field shows the text in its
	// "Text" child, as the engine's input field does.
	private static void TypeText(GameObject target, string text)
	{
		InputField field = target.GetComponent<InputField>();
		if (field == null)
		{
			throw new ArgumentException("no input field at " + target.name);
		}
		field.text = text;
		for (int i = 0; i < target.transform.childCount; i++)
		{
			if (target.transform.GetChild(i).name == "Text")
			{
				target.transform.GetChild(i).gameObject.GetComponent<Text>().text = text;
			}
		}
	}

	public string Show(string path)
	{
		StringBuilder text = new StringBuilder();
		if (path == null)
		{
			foreach (GameObject root in EngineHost.Roots)
			{
				Show(root.transform, 0, text);
			}
		}
		else
		{
			Show(Find(path).transform, 0, text);
		}
		return text.ToString();
	}

	private static void Show(Transform node, int depth, StringBuilder text)
	{
		GameObject go = node.gameObject;
		text.Append(' ', depth * 2).Append(go.name).Append(go.activeSelf ? "" : " (inactive)");
		foreach (Component component in go.GetComponents<Component>())
		{
			if (component is Text label)
			{
				text.Append(" text=\"").Append(label.text).Append('"');
			}
			else if (component is Image image && image.fillAmount < 1.0f)
			{
				text.Append(" fill=").Append(image.fillAmount.ToString("0.###", CultureInfo.InvariantCulture));
			}
			else if (component is ScrollRect scroll)
			{
				text.Append(" scroll=").Append(scroll.verticalNormalizedPosition.ToString("0.###", CultureInfo.InvariantCulture));
			}
			else if (component is Animator animator)
			{
				foreach (var parameter in animator.Parameters)
				{
					text.Append(' ').Append(parameter.Key).Append('=').Append(Convert.ToString(parameter.Value, CultureInfo.InvariantCulture));
				}
			}
		}
		text.AppendLine();
		for (int i = 0; i < node.childCount; i++)
		{
			Show(node.GetChild(i), depth + 1, text);
		}
	}
}
