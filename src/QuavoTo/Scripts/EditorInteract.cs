/*
 * Receives editor commands as JSON strings and answers each one synchronously with a JSON reply
 * string. InstantMessage flattens the incoming object into a command name plus typed arguments.
 * OnMessage then dispatches on that name to read or apply scene state, parse scripts, list the
 * assets a script and canvas need, describe canvas nodes, start or stop playback through
 * GameManager, pause time and record modifier keys. Replies are built by RequestResult and are
 * empty whenever the request carries no requestID. A manifest or canvas loaded by one command is
 * kept in a field and reused by later commands, so LoadManifestBase64 or GetAssetsList affect a
 * following Start or GetCanvasTypes.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text;

using UnityEngine;

using System.Linq;

using QuavoTo;
using QuavoTo.V1;

using System.Diagnostics;

namespace QuavoTo
{
public class EditorInteractManager : SingletonMonoBehaviour<EditorInteractManager>
{
    /// <summary>
    /// Manifest text kept between commands. It is set by LoadManifestBase64 or by a Start that
    /// names a pack, and is used by a later Start that supplies no script.
    /// </summary>
    string m_manifest;
    RectInt m_windowRect;

    /// <summary>
    /// Modifier states reported by the editor through the OnKey command. They are static so
    /// ShiftButton and CtrlButton can read them without an instance.
    /// </summary>
    static bool m_keyShift = false;
    static bool m_keyCtrl = false;

    /// <summary>
    /// Canvas cached by GetAssetsList when it is given a canvasURL. GetCanvasTypes reads it, and
    /// Start loads it into CanvasManager when no canvasURL is passed. A failed load sets it to
    /// null.
    /// </summary>
    CanvasData m_canvas;

    /// <summary>
    /// True when the editor reported Shift held or either physical Shift key is down, so remote and
    /// local input both count.
    /// </summary>
    public static bool ShiftButton
    {
        get
        {
            return m_keyShift || Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        }
    }
    /// <summary>
    /// Same rule as ShiftButton, applied to the Control keys.
    /// </summary>
    public static bool CtrlButton
    {
        get
        {
            return m_keyCtrl || Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
        }
    }

    /// <summary>
    /// Parses one JSON command object. The "cmd_" key becomes the command name, and every other key
    /// becomes an argument. Arguments are typed by testing string, int, bool and double in that
    /// order; any other value, such as an array or object, is stored re-serialized as JSON text.
    /// Returns null when the text is not JSON or carries no command, otherwise OnMessage's reply.
    /// Example: {"cmd_":"Pause","paused":false} yields cmd Pause with paused stored as bool false.
    /// </summary>
    public string InstantMessage(string message)
    {
        var json = JsonHelper.FromJson(message);
        if (json == null) return null;

        var msg = new MessageObject();

        msg.args = new Dictionary<string, object>();
        
        foreach (var key in json.Keys)
        {
            if (key == "cmd_")
            {
                msg.cmd = (string)json[key];
                continue;
            }
            var j = json[key];
            if (j == null)
            {
                msg.args.Add(key, null);
            }
            else if (j.IsString)
            {
                msg.args.Add(key, (string)j);
            }
            else if (j.IsInt)
            {
                // Int is tested before double, so a whole number such as 3 is stored as a boxed
                // int. GetArg<double> on it then returns the default, because the is-check does
                // not convert between numeric types.
                msg.args.Add(key, (int)j);
            }
            else if (j.IsBoolean)
            {                
                msg.args.Add(key, (bool)j);
            }
            else if (j.IsDouble)
            {                
                msg.args.Add(key, (double)j);
            }
            else
            {
                // Nested values are passed on as JSON text, so handlers must read them with
                // GetArg<string>.
                msg.args.Add(key, JsonHelper.ToJson(j));
            }
        }

        // A message without "cmd_", or with an empty one, gets no reply.
        if (string.IsNullOrEmpty(msg.cmd)) return null;

        return OnMessage(msg);
    }

    /// <summary>
    /// Command name plus the flattened arguments produced by InstantMessage.
    /// </summary>
    private class MessageObject
    {
        public string cmd;
        public Dictionary<string, object> args;

        public MessageObject() {}

        /// <summary>
        /// Returns the stored value only when its runtime type is T. A missing key, a stored null
        /// or a value of another type all give defaultValue. Example: args["force"] = "true" (a
        /// string) makes GetArg&lt;bool&gt;("force", false) return false.
        /// </summary>
        public T GetArg<T>(string name, T defaultValue)
        {
            object obj;
            if (args.TryGetValue(name, out obj))
            {
                if (obj is T) return (T)obj;
            }
            return defaultValue;
        }

        /// <summary>
        /// Tests presence only, so it returns true even when the stored value is null.
        /// </summary>
        public bool HasArg(string name)
        {
            return args.ContainsKey(name);
        }
    }

    public static bool IsInEditorMode()
    {
        return false;
    }

    public static bool IsInPreviewMode()
    {
        return false;
    }

    static Dictionary<string, int> ss_counter = new Dictionary<string, int>();
    static Dictionary<string, int> ss_beforeCounter = new Dictionary<string, int>();

    public static void OnCanvasSelected(string id)
    {
    }

    public static void OnPreviewUpdateCamPosScale(Vector2 pos, float scale)
    {
    }

    public static void OnPreviewUpdatePosScale(string id, Vector2 pos, float scale)
    {
    }

    public static void OnCanvasUpdatePosSize(string id, Vector2 pos, Vector2 size)
    {
    }

    public static void ShowLoading(bool is_loading)
    {
    }

    public static void OnDramaFinish()
    {
    }

    static Action<string, List<string>> onSpeakerNameChanged;
    static Action onPreviewFinish;
    static Action onRouteFinish;

    void Awake()
    {
    }

    private void OnApplicationFocus(bool hasFocus)
    {
    }

    /// <summary>
    /// In editor mode, installs a single EditorResProvider as both the resource provider and the
    /// resource-meta provider, and frees the cursor for mouse use.
    /// </summary>
    void Start()
    {
        // resource provider
        if (IsInEditorMode())
        {
            var provider = new EditorResProvider();
            ResourcesProvider.provider = provider;
            ResourceMeta.SetProvider(provider);
            Cursor.lockState = CursorLockMode.None;
        }
    }

    /// <summary>
    /// Dispatches one command by exact name match; unknown commands return null. url, asset and
    /// requestID are read up front for every command. Commands that return null send no reply, and
    /// commands that reply through RequestResult do so only when requestID is set.
    /// </summary>
    string OnMessage(MessageObject msg)
    {
        string url = msg.GetArg<string>("url", string.Empty);
        string asset = msg.GetArg<string>("asset", string.Empty);
        string requestID = msg.GetArg<string>("requestID", string.Empty);

        string scriptPath = url;
        if (!string.IsNullOrEmpty(asset))
        {
            // An asset name takes precedence over url, but is kept only if the current engine
            // manifest lists it; otherwise scriptPath becomes empty. This lookup runs for any
            // message carrying an asset argument.
            scriptPath = (GameManager.Instance.Engine.Manifest.GetAsset(asset) == null) ? string.Empty : asset;
        }

        // State
        if (msg.cmd == "GetSceneState")
        {
            string state = SceneStateManager.GetState().ToJson();
            return RequestResult(requestID, state, null);
        }
        
        // State
        if (msg.cmd == "GetAppliedSceneState")
        {
            string state = SceneStateManager.GetAppliedState().ToJson();
            return RequestResult(requestID, state, null);
        }
        
        // State
        if (msg.cmd == "ApplySceneState")
        {
            string s = msg.GetArg<string>("state", string.Empty);
            var state = new SceneStateManager.State();

            // With force set, an empty State is applied first, so the scene is reset before the
            // parsed state is applied on top of it.
            if (msg.GetArg<bool>("force", false))
            {
                SceneStateManager.ApplyState(GameManager.Instance.Engine, state);
            }

            state.FromJson(s);
            SceneStateManager.ApplyState(GameManager.Instance.Engine, state);
            return null;
        }

        // Load Manifest
        if (msg.cmd == "LoadManifestBase64")
        {
            // Only stores the decoded manifest. Nothing starts until a later Start without a
            // script uses it.
            m_manifest = FromBase64(msg.GetArg<string>("manifest", string.Empty));
            return null;
        }

        // Parse Script
        if (msg.cmd == "ParseScript")
        {
            // Text sources are tried in this order: inline textBase64, then scriptPath, then url.
            // Because scriptPath equals url unless an asset was given, the url branch is reached
            // only when an asset name was sent but the manifest lacks it.
            string text = msg.GetArg<string>("textBase64", string.Empty);
            if (!string.IsNullOrEmpty(text))
            {
                text = FromBase64(text);
            }
            else if (!string.IsNullOrEmpty(scriptPath))
            {
                text = ResourcesProvider.LoadText(scriptPath);
                if (string.IsNullOrEmpty(text))
                {
                    return RequestResult(requestID, string.Empty, "unable to read file");
                }
            }
            else if (!string.IsNullOrEmpty(url))
            {
                text = ResourcesProvider.LoadText(url);
                if (string.IsNullOrEmpty(text))
                {
                    return RequestResult(requestID, string.Empty, "unable to read file");
                }
            }

            var commands = CommandParser.Parse(text);
            if (commands == null)
            {
                return RequestResult(requestID, string.Empty, "unable to parse script");
            }
            // Builds a JSON array of one-key objects keyed by command type name, e.g.
            // [{"CharacterCommand":{...}},{"FuncCommand":{...}}]. TrimEnd removes the trailing
            // comma, and an empty command list gives [].
            string result = "[";
            foreach (var cmd in commands)
            {
                result += "{\"" + cmd.GetType().Name + "\":" + JsonHelper.ToJson(cmd) + "},";
            }
            return RequestResult(requestID, result.TrimEnd(',') + "]");
        }

        // Get Assets
        if (msg.cmd == "GetAssetsList")
        {
            // parse script

            string scriptURL = msg.GetArg<string>("scriptURL", string.Empty);
            // scriptURL wins over scriptBase64. With neither present, the empty base64 string
            // decodes to empty text and the request fails with "Invalid args".
            string text = string.IsNullOrEmpty(scriptURL) ? FromBase64(msg.GetArg<string>("scriptBase64", string.Empty)) : ResourcesProvider.LoadText(scriptURL);
            if (string.IsNullOrEmpty(text))
            {
                return RequestResult(requestID, string.Empty, "Invalid args");
            }
            var commands = CommandParser.Parse(text);
            if (commands == null)
            {
                return RequestResult(requestID, string.Empty, "unable to parse script");
            }

            // get canvas

            CanvasData canvas = m_canvas;
            string canvasURL = msg.GetArg<string>("canvasURL", string.Empty);
            // A canvasURL replaces the cached canvas; without one, the previously cached canvas is
            // reused. A failed load stores null, so later GetCanvasTypes calls also fail until a
            // canvas loads.
            if (!string.IsNullOrEmpty(canvasURL))
            {
                canvas = new CanvasData();
                if (!canvas.Load(canvasURL))
                {
                    canvas = null;
                }
                m_canvas = canvas;
            }
            if (canvas == null)
            {
                return RequestResult(requestID, string.Empty, "Canvas not found");
            }
            
            // get things

            var list       = new List<string>();
            // nodeIdList gathers canvas node ids that are expanded into assets later, while list
            // gathers asset names that go straight into the reply.
            var nodeIdList = new List<string>();

            // Appends a non-empty name only once, keeping first-seen order. This keeps duplicates
            // out of the reply and keeps empty canvasURL or scriptURL values from being listed.
            Action<string, List<string>> doAdd = (name, l) =>
            {
                if (!string.IsNullOrEmpty(name) && !l.Contains(name))
                {
                    l.Add(name);
                }
            };

            foreach (var command in commands)
            {
                // Uses an exact type comparison, so subclasses of these command types are not
                // matched. Character names are collected as node ids, and the first argument of a
                // speak call is taken as an asset name.
                if (command.GetType() == typeof(CharacterCommand))
                {
                    var cmd = (CharacterCommand)command;

                    doAdd(cmd.Name, nodeIdList);

                    if (cmd.FuncName == "speak" && cmd.Args.Count > 0)
                    {
                        doAdd(cmd.Args[0], list);
                    }
                }
                else if (command.GetType() == typeof(FuncCommand))
                {
                    var cmd = (FuncCommand)command;

                    // Only these function names contribute. background and canvas_add name nodes
                    // (first and second argument respectively). background_anim (second argument),
                    // ambient, bgm, se and voice (first argument) name assets directly. Calls with
                    // too few arguments are skipped.
                    switch (cmd.Name)
                    {
                    case "background":
                        if (cmd.Args.Count > 0) doAdd(cmd.Args[0], nodeIdList);
                        break;
                    case "background_anim":
                        if (cmd.Args.Count > 1) doAdd(cmd.Args[1], list);
                        break;
                    case "canvas_add":
                        if (cmd.Args.Count > 1) doAdd(cmd.Args[1], nodeIdList);
                        break;
                    case "ambient":
                        if (cmd.Args.Count > 0) doAdd(cmd.Args[0], list);
                        break;
                    case "bgm":
                        if (cmd.Args.Count > 0) doAdd(cmd.Args[0], list);
                        break;
                    case "se":
                        if (cmd.Args.Count > 0) doAdd(cmd.Args[0], list);
                        break;
                    case "voice":
                        if (cmd.Args.Count > 0) doAdd(cmd.Args[0], list);
                        break;
                    }
                }
            }

            // Each referenced node is expanded into its own asset names; ids the canvas does not
            // know are skipped.
            foreach (var nodeId in nodeIdList)
            {
                var node = canvas.GetNode(nodeId);
                if (node == null) continue;

                var assets = node.GetAssetsList();
                foreach (var assetName in assets)
                {
                    doAdd(assetName, list);
                }
            }

            // asset list
            foreach (var assetName in canvas.Includes)
            {
                doAdd(assetName, list);
            }

            // The canvas and script URLs themselves are listed last.
            doAdd(canvasURL, list);
            doAdd(scriptURL, list);

            return RequestResult(requestID, JsonHelper.ToJson(list));
        }

        // Query
        if (msg.cmd == "GetCanvasTypes")
        {
            var sw = Stopwatch.StartNew();

            if (m_canvas == null)
                return RequestResult(requestID, string.Empty, "Canvas not loaded");

            sw.Stop();

            var sw2 = Stopwatch.StartNew();

            bool namesOnly  = msg.GetArg<bool>("namesOnly", false);            
            var objectInfos = new List<JSonObjectInfo>();

            // Filter passed to GetNodes; it is null when no type argument is sent.
            var nodeTypeName = msg.GetArg<string>("type", null);

            var nodes = m_canvas.GetNodes(nodeTypeName);

            // Nodes sharing an id are reported once, keeping the first occurrence. The check is a
            // linear Find over the results gathered so far.
            foreach (var node in nodes)
            {
                // ignore duplicates
                if (objectInfos.Find(i => node.id == i.id) != null) continue;

                var objectInfo  = new JSonObjectInfo();
                objectInfo.id   = node.id;
                objectInfo.name = node.name;
                objectInfo.type = node.type;

                // namesOnly leaves variables null, giving a lighter listing of id, name and type
                // only.
                if (!namesOnly)
                {
                    objectInfo.variables = node.GetVars();
                }

                objectInfos.Add(objectInfo);
            }

            string data = JsonHelper.ToJson(objectInfos);

            sw2.Stop();

            return RequestResult(requestID, data);
        }

        // Commands 

        if (msg.cmd == "Start")
        {
            // close old editors
            StopAllEditors();

            // resource provider
            string packPath = msg.GetArg<string>("pack", string.Empty);
            // A pack path swaps in a zip-backed provider before anything loads. An invalid pack
            // ends the command with no reply, after playback has already been stopped.
            if (!string.IsNullOrEmpty(packPath))
            {
                var provider = new ZipResProvider(packPath);
                if (!provider.IsValid())
                {
                    return null;
                }

                ResourcesProvider.provider = provider;

                // load manifest
                m_manifest = ResourcesProvider.LoadText("manifest.xml");
                // Manifest names are tried in the order manifest.xml, manifest.gadp, manifest, and
                // the first non-empty text wins.
                if (string.IsNullOrEmpty(m_manifest)) m_manifest = ResourcesProvider.LoadText("manifest.gadp");
                if (string.IsNullOrEmpty(m_manifest)) m_manifest = ResourcesProvider.LoadText("manifest");
            }

            string scriptURL = msg.GetArg<string>("scriptURL", string.Empty);
            // A script, taken from scriptURL or else scriptBase64, takes precedence over the
            // manifest. A manifest start defaults to episode 1, chapter 1, command 0. If neither
            // source yields text, nothing is started.
            string script = string.IsNullOrEmpty(scriptURL) ? FromBase64(msg.GetArg<string>("scriptBase64", string.Empty)) : ResourcesProvider.LoadText(scriptURL);
            if (!string.IsNullOrEmpty(script))
            {
                // Start with script
                string canvasURL = msg.GetArg<string>("canvasURL", string.Empty);

                // Without a canvasURL, the canvas cached by GetAssetsList is loaded into
                // CanvasManager, and null rather than an empty string is passed to
                // StartWithScript.
                if (string.IsNullOrEmpty(canvasURL))
                {
                    CanvasManager.Load(m_canvas);
                    canvasURL = null;
                }

                GameManager.Instance.StartWithScript(script, canvasURL, msg.GetArg<int>("command", 0));
            }
            else if (!string.IsNullOrEmpty(m_manifest))
            {
                // Start with manifest
                GameManager.Instance.StartWithManifest(m_manifest, msg.GetArg<int>("episode", 1), msg.GetArg<int>("chapter", 1), msg.GetArg<int>("command", 0));
            }
            return null;
        }

        if (msg.cmd == "Stop")
        {
            StopAllEditors();
            return null;
        }

        if (msg.cmd == "Next")
        {
            return null;
        }

        if (msg.cmd == "Pause")
        {
            // paused defaults to true, so a Pause without arguments freezes game time; false
            // restores normal speed.
            Time.timeScale = msg.GetArg<bool>("paused", true) ? 0.0f : 1.0f;

            return null;
        }

        if (msg.cmd == "Auth")
        {
            NetworkManager.Instance.OauthRequest(() =>
            {
            },
            () =>
            {
            });
            return null;
        }
        
        // Misc

        if (msg.cmd == "SetURLPrefix")
        {
            // Stored statically on EditorResProvider, so it applies to every instance of it.
            EditorResProvider.m_urlPrefix = msg.GetArg<string>("prefix", string.Empty);
            return null;
        }

        if (msg.cmd == "OnKey")
        {
            // Every argument is treated as a key name, including requestID or url if sent, and
            // unrecognized names are only logged. Values must be booleans, because the unboxing
            // cast throws otherwise.
            foreach (var p in msg.args)
            {
                switch (p.Key)
                {
                    case "shift":   m_keyShift = (bool)p.Value; break;
                    case "ctrl":    m_keyCtrl = (bool)p.Value;  break;
                    default: UnityEngine.Debug.Log("unknown key: " + p.Key); break;
                }
            }
            return null;
        }

        if (msg.cmd == "Log")
        {
            return null;
        }

        // Answers only when a requestID is given.
        if (msg.cmd == "Ping") return RequestResult(requestID, "Pong");

        return null;
    }

    bool StartCanvasEditor()
    {
        return true;
    }

    bool StartPreview()
    {
        return true;
    }

    /// <summary>
    /// Stopping all editors amounts to stopping the running game.
    /// </summary>
    void StopAllEditors()
    {
        GameManager.Instance.Stop();
    }

    /// <summary>
    /// A trailing '?' marks a URL to reload. In that case it returns true and strips every trailing
    /// '?', e.g. "bg.png??" becomes "bg.png". Otherwise url is left unchanged and the result is
    /// false, including for null or empty input.
    /// </summary>
    public static bool ShouldReload(ref string url)
    {
        if (string.IsNullOrEmpty(url) || url[url.Length - 1] != '?')
        {
            return false;
        }
        url = url.TrimEnd('?');
        return true;
    }

    ////////////////////////////////////////////////////////////////////////////////
    // Utility

    void SetStateValue(string path, object value, ref SceneStateManager.State state, bool copy = false)
    {
        // Works on a JSON copy of the current global scene state, not on the state passed in. It
        // walks a dotted path such as "camera.pos" key by key and returns without touching state
        // if any key is missing. Only string, int, float and bool values are written; for other
        // types the leaf stays unchanged, but state is still rebuilt from the copy.
        var stateJson = SceneStateManager.GetState().ToJson();
        var json = JsonHelper.FromJson(stateJson);
        var keys = path.Split('.');
        var cur = json;

        for (int i = 0; i < keys.Length; i++)
        {
            var key = keys[i];
            if (cur.Keys.Contains(key))
            {
                if (i < keys.Length - 1)
                {
                    cur = cur[key];
                }
                else
                {
                    if (value.GetType() == typeof(string))
                        cur[key] = (string)value;
                    else if (value.GetType() == typeof(int))
                        cur[key] = (int)value;
                    else if (value.GetType() == typeof(float))
                        cur[key] = (float)value;
                    else if (value.GetType() == typeof(bool))
                        cur[key] = (bool)value;
                }
            }
            else
            {
                return;
            }
        }

        // With copy set, the caller's reference is replaced by a fresh State before loading,
        // instead of the existing object being overwritten.
        if (copy)
            state = new SceneStateManager.State();

        state.FromJson(json.ToJson());
    }

    /// <summary>
    /// Builds the reply JSON by string concatenation. result is inserted as raw JSON text, while
    /// error is placed between quotes. Example: ("7", "[1]") gives { "requestID" : "7", "success" :
    /// true, "result" : [1] }, and ("7", "", "x") gives { "requestID" : "7", "success" : false,
    /// "error" : "x" }.
    /// </summary>
    static string RequestResult(string id, string result = "", string error = null)
    {
        // Without a requestID, the reply is an empty string.
        if (string.IsNullOrEmpty(id))
        {
            return string.Empty;
        }
        bool success = string.IsNullOrEmpty(error);

        string dst = ("{ \"requestID\" : \"" + id + "\", \"success\" : " + success.ToString().ToLower());
        if (success)
        {
            if (!string.IsNullOrEmpty(result))
            {
                // An empty result on success leaves the result field out entirely.
                dst = dst + ", \"result\" : " + result;
            }
        }
        else
        {
            dst = dst + ", \"error\" : \"" + error + "\"";
        }
        return dst + " }";
    }

    public static void SendState()
    {
    }

    /// <summary>
    /// Decodes base64 into UTF-8 text. Convert.FromBase64String throws FormatException on malformed
    /// input, and an empty string decodes to empty text.
    /// </summary>
    static string FromBase64(string str)
    {
        byte[] bytes = Convert.FromBase64String(str);
        return System.Text.Encoding.UTF8.GetString(bytes);
    }

    static string ToBase64(string str)
    {
        return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(str));
    }

    /// <summary>
    /// Masking with int.MaxValue clears the sign bit, so the value stays non-negative after
    /// TickCount wraps; e.g. -5 becomes 2147483643.
    /// </summary>
    static int GetTicks()
    {
        return System.Environment.TickCount & int.MaxValue;
    }

    public static void OnCommandExecute(int cmdIdx)
    {
    }

    /// <summary>
    /// Per-node entry serialized by GetCanvasTypes; variables stays null when namesOnly is set.
    /// </summary>
    class JSonObjectInfo
    {
        public string id;
        public string name;
        public string type;
        public List<KeyValuePair<string, List<string>>> variables;
    }

    class JSonNode
    {
        public Dictionary<string, object> attributes;
        public List<JSonNode> children;
    }

    class JSonNode2
    {
        public Dictionary<string, object> attributes;
        public string parentId;
        public string before;
        public string after;
    }
}
}
