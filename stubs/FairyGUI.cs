// Stand-in for FairyGUI (third-party UI library, not served here; the renderer is not rebuilt): objects,
// views read from Resources/<package>/<Name>.xml, windows, lists and timers, with nothing drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using UnityEngine;

namespace FairyGUI
{
    public delegate void EventCallback0();

    public delegate void TimerCallback(object param);

    public delegate void ListItemRenderer(int index, GObject item);

    public class EventListener
    {
        private EventCallback0 _callbacks;

        public void Add(EventCallback0 callback)
        {
            _callbacks += callback;
        }

        public void Call()
        {
            // Each Add appends, so a callback added twice runs twice, whereas FairyGUI removes a
            // callback before adding it again.
            _callbacks?.Invoke();
        }
    }

    public class GObject
    {
        public string name;
        public string text;
        public bool visible = true;
        public float x, y, width, height;
        public GComponent parent;
        public EventListener onClick = new EventListener();
        public EventListener onTouchBegin = new EventListener();
        public EventListener onTouchEnd = new EventListener();

        public Vector2 size
        {
            get => new Vector2(width, height);
            set
            {
                width = value.x;
                height = value.y;
            }
        }

        public GComponent asCom => this as GComponent;
        public GButton asButton => this as GButton;
        public GGraph asGraph => this as GGraph;
        public GList asList => this as GList;
        public GTextField asTextField => this as GTextField;
    }

    public class GGraph : GObject
    {
    }

    public class GTextField : GObject
    {
    }

    public class GButton : GObject
    {
    }

    public class Controller
    {
        public string name;
        public int selectedIndex;
    }

    public class GComponent : GObject
    {
        public List<GObject> children = new List<GObject>();
        public List<Controller> controllers = new List<Controller>();

        public GObject GetChild(string name) => children.Find(c => c.name == name);

        public Controller GetController(string name) => controllers.Find(c => c.name == name);

        public void AddChild(GObject child)
        {
            child.parent?.RemoveChild(child);
            children.Add(child);
            child.parent = this;
        }

        public void RemoveChild(GObject child)
        {
            children.Remove(child);
            child.parent = null;
        }
    }

    public class GList : GComponent
    {
        public string defaultItem;
        public ListItemRenderer itemRenderer;

        // Makes that many items from the default item and hands each to itemRenderer.
        public int numItems
        {
            get => children.Count;
            set
            {
                children.Clear();
                for (int i = 0; i < value; i++)
                {
                    GObject item = UIPackage.CreateObjectFromURL(defaultItem);
                    AddChild(item);
                    // itemRenderer is called with no null check, unlike FairyGUI, which skips it
                    // when unset. Items removed by Clear are dropped, not pooled.
                    itemRenderer(i, item);
                }
            }
        }
    }

    public class GRoot : GComponent
    {
        public static GRoot inst = new GRoot();

        public GRoot()
        {
            width = Screen.width;
            height = Screen.height;
        }
    }

    public class Window : GComponent
    {
        private GComponent _contentPane;
        private bool _inited;

        public GComponent contentPane
        {
            get => _contentPane;
            set
            {
                _contentPane = value;
                AddChild(value);
            }
        }

        public bool isShowing => parent != null;

        protected virtual void OnInit()
        {
        }

        protected virtual void OnShown()
        {
        }

        public void Show()
        {
            if (!_inited)
            {
                _inited = true;
                OnInit();
            }
            GRoot.inst.AddChild(this);
            OnShown();
        }

        public void Hide()
        {
            parent?.RemoveChild(this);
        }

        public void SetSize(float width, float height)
        {
            size = new Vector2(width, height);
        }

        public void Center()
        {
            x = (GRoot.inst.width - width) / 2;
            y = (GRoot.inst.height - height) / 2;
        }
    }

    public static class UIObjectFactory
    {
        internal static Dictionary<string, Type> _extensions = new Dictionary<string, Type>();

        public static void SetPackageItemExtension(string url, Type type)
        {
            _extensions[url] = type;
        }
    }

    // A view: <component> with <controller name=".."/> and a <displayList> of graph, text, button,
    // list (defaultItem) and component elements, each with name, text and visible.
    public static class UIPackage
    {
        private static Dictionary<string, XElement> _items = new Dictionary<string, XElement>();

        public static void AddPackage(string name)
        {
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", name), "*.xml"))
            {
                _items[GetItemURL(name, Path.GetFileNameWithoutExtension(file))] = XElement.Load(file);
            }
        }

        public static string GetItemURL(string pkgName, string resName) => "ui://" + pkgName + "/" + resName;

        public static GObject CreateObject(string pkgName, string resName) => CreateObjectFromURL(GetItemURL(pkgName, resName));

        public static GObject CreateObjectFromURL(string url)
        {
            Type type;
            GComponent com = UIObjectFactory._extensions.TryGetValue(url, out type) ? (GComponent)Activator.CreateInstance(type) : new GComponent();
            // An unknown url throws KeyNotFoundException here, whereas FairyGUI's CreateObject
            // logs an error and returns null.
            return Build(com, _items[url]);
        }

        static GObject Build(GObject obj, XElement element)
        {
            obj.name = (string)element.Attribute("name");
            obj.text = (string)element.Attribute("text");
            obj.visible = (string)element.Attribute("visible") != "false";
            if (obj is GList list)
            {
                list.defaultItem = (string)element.Attribute("defaultItem");
            }
            else if (obj is GComponent com)
            {
                foreach (XElement c in element.Elements("controller"))
                {
                    com.controllers.Add(new Controller { name = (string)c.Attribute("name") });
                }
                foreach (XElement c in element.Elements("displayList").Elements())
                {
                    com.AddChild(Build(New(c.Name.LocalName), c));
                }
            }
            return obj;
        }

        static GObject New(string tag) => tag switch
        {
            "graph" => new GGraph(),
            "text" => new GTextField(),
            "button" => new GButton(),
            "list" => new GList(),
            _ => new GComponent()
        };
    }

    // Driven by a hidden behaviour; intervals in scaled time.
    public class Timers
    {
        internal static Timers _inst;
        private MonoBehaviour _engine = new GameObject("[Timers]").AddComponent<MonoBehaviour>();

        public static Timers inst => _inst ??= new Timers();

        public void Add(float interval, int repeat, TimerCallback callback)
        {
            // Each Add starts its own run, whereas FairyGUI keeps one timer per callback and
            // resets it when the callback is added again.
            _engine.StartCoroutine(Run(interval, repeat, callback));
        }

        public void CallLater(TimerCallback callback)
        {
            Add(0, 1, callback);
        }

        public void StartCoroutine(IEnumerator routine)
        {
            _engine.StartCoroutine(routine);
        }

        IEnumerator Run(float interval, int repeat, TimerCallback callback)
        {
            // A repeat of 0 runs nothing here, unlike FairyGUI, where 0 repeats forever.
            for (int i = 0; i < repeat; i++)
            {
                yield return interval > 0 ? new WaitForSeconds(interval) : null;
                callback(null);
            }
        }
    }
}
