// Stand-in for the Unity player loop (the host's part of the engine): loads a scene, keeps prefabs,
// and runs frames: Start, Update, coroutines, then triggers between boxes that begin to overlap.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Runtime
    {
        internal static List<GameObject> _objects = new List<GameObject>();
        private static List<Routine> _routines = new List<Routine>();
        private static HashSet<(BoxCollider, BoxCollider)> _touching = new HashSet<(BoxCollider, BoxCollider)>();

        class Routine
        {
            public MonoBehaviour owner;
            public Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public float wait;
        }

        // Forgets every object, coroutine, timer and window of the last scene.
        public static void Load()
        {
            _objects.Clear();
            _routines.Clear();
            _touching.Clear();
            Resources._prefabs.Clear();
            Time.timeScale = 1f;
            FairyGUI.GRoot.inst = new FairyGUI.GRoot();
            FairyGUI.Timers._inst = null;
            engine.GameEngine._inst = null;
        }

        // A prefab stays out of the scene.
        public static void Register(string path, GameObject prefab)
        {
            _objects.Remove(prefab);
            Resources._prefabs[path] = prefab;
        }

        public static void Call(Component component, string method, params object[] args)
        {
            component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, args);
        }

        public static void Broadcast(string method, params object[] args)
        {
            Behaviours().ForEach(b => Call(b, method, args));
        }

        static List<MonoBehaviour> Behaviours() => _objects.Where(o => o.activeSelf).SelectMany(o => o._components.OfType<MonoBehaviour>()).ToList();

        public static void Frame(float dt)
        {
            Time.deltaTime = dt * Time.timeScale;
            foreach (MonoBehaviour behaviour in Behaviours().Where(b => !b._started))
            {
                behaviour._started = true;
                Call(behaviour, "Start");
            }
            Broadcast("Update");
            foreach (Routine routine in _routines.ToArray())
            {
                // A coroutine of an inactive object only pauses here and resumes once the object
                // is active again, whereas Unity stops the coroutines of a deactivated object.
                if (routine.owner.gameObject.activeSelf && (routine.wait -= Time.deltaTime) <= 1e-4f)
                {
                    Step(routine);
                }
            }

            List<BoxCollider> boxes = _objects.Where(o => o.activeSelf).SelectMany(o => o._components.OfType<BoxCollider>()).ToList();
            HashSet<(BoxCollider, BoxCollider)> touching = new HashSet<(BoxCollider, BoxCollider)>();
            for (int i = 0; i < boxes.Count; i++)
            {
                for (int j = i + 1; j < boxes.Count; j++)
                {
                    if (Overlap(boxes[i], boxes[j]))
                    {
                        touching.Add((boxes[i], boxes[j]));
                    }
                }
            }
            // Any two active boxes that begin to overlap raise OnTriggerEnter on both objects, and
            // the boxes are compared as axis-aligned, ignoring rotation; Unity also needs a
            // trigger collider and a Rigidbody for this call.
            foreach ((BoxCollider a, BoxCollider b) in touching.Except(_touching).ToList())
            {
                a.gameObject._components.OfType<MonoBehaviour>().ToList().ForEach(c => Call(c, "OnTriggerEnter", b));
                b.gameObject._components.OfType<MonoBehaviour>().ToList().ForEach(c => Call(c, "OnTriggerEnter", a));
            }
            _touching = touching;
        }

        static bool Overlap(BoxCollider a, BoxCollider b)
        {
            Vector3 d = a.transform.position + a.center - b.transform.position - b.center;
            return System.Math.Abs(d.x) * 2 < a.size.x + b.size.x && System.Math.Abs(d.y) * 2 < a.size.y + b.size.y
                && System.Math.Abs(d.z) * 2 < a.size.z + b.size.z;
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator enumerator)
        {
            Routine routine = new Routine { owner = owner };
            routine.stack.Push(enumerator);
            _routines.Add(routine);
            Step(routine);
        }

        // Runs to the next yield; a yielded IEnumerator runs to its end first.
        static void Step(Routine routine)
        {
            while (routine.stack.Count > 0)
            {
                IEnumerator top = routine.stack.Peek();
                if (!top.MoveNext())
                {
                    routine.stack.Pop();
                }
                else if (top.Current is IEnumerator inner)
                {
                    routine.stack.Push(inner);
                }
                else
                {
                    routine.wait = top.Current is WaitForSeconds w ? w.seconds : 0;
                    return;
                }
            }
            _routines.Remove(routine);
        }
    }
}
