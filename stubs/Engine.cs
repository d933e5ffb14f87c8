// Stand-ins for the maker's own framework (cannot be had here): GameEngine, LG, G, Param,
// EPlayerPrefs, Sounds (the audio device is not rebuilt: it logs what would play) and the pools.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace engine
{
    // A behaviour that runs coroutines.
    public class GameEngine : MonoBehaviour
    {
        internal static GameEngine _inst;

        public static GameEngine inst => _inst ??= new GameObject("GameEngine").AddComponent<GameEngine>();
    }
}

namespace engine.utils
{
    public static class LG
    {
        public static bool Debug;

        public static void i(string text)
        {
            UnityEngine.Debug.Log(text);
        }
    }

    public static class G
    {
        private static Dictionary<string, Action<object>> _events = new Dictionary<string, Action<object>>();

        public static string GetPhoneName() => Environment.MachineName;

        public static string GetPhoneDeviceId() => File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;

        public static void AddEvent(string name, Action<object> listener)
        {
            _events[name] = _events.GetValueOrDefault(name) + listener;
        }

        public static void SendEvent(string name, object data)
        {
            _events.GetValueOrDefault(name)?.Invoke(data);
        }
    }

    // The game's online parameters, key=value lines of Resources/params.txt.
    public class Param
    {
        public static Param inst = new Param();

        public Dictionary<string, string> _params = File.ReadLines(Path.Combine(AppContext.BaseDirectory, "Resources", "params.txt"))
            .Select(l => l.Split('=')).Where(p => p.Length == 2).ToDictionary(p => p[0].Trim(), p => p[1].Trim());

        public bool isTrueOrFalse(string key) => _params.GetValueOrDefault(key) == "true";

        // True with the per-cent chance that the key's value gives.
        public bool RandAdParams(string key) => UnityEngine.Random.Range(0, 100) < int.Parse(_params.GetValueOrDefault(key, "0"));
    }

    public static class EPlayerPrefs
    {
        public static int GetInt(string key, int defaultValue) => PlayerPrefs.GetInt(key, defaultValue);

        public static void SetInt(string key, int value)
        {
            PlayerPrefs.SetInt(key, value);
        }
    }

    public class Sounds
    {
        public static Sounds inst = new Sounds();

        public void PlayBgMusic(string pkgName, string resName)
        {
            UnityEngine.Debug.Log("[music] " + resName);
        }

        public void PlayOneShotSound(string pkgName, string resName)
        {
            UnityEngine.Debug.Log("[sound] " + resName);
        }
    }
}

namespace engine.pools
{
    public static class Pools
    {
        public static GameObjectPool Create(string name, GameObject prefab, int initial, int max) => new GameObjectPool(prefab);
    }

    public class GameObjectPool
    {
        private GameObject _prefab;
        private Stack<GameObject> _free = new Stack<GameObject>();

        public GameObjectPool(GameObject prefab)
        {
            _prefab = prefab;
        }

        // A copy taken back earlier, else a new one.
        public GameObject Obtain()
        {
            GameObject obj = _free.Count > 0 ? _free.Pop() : GameObject.Instantiate(_prefab);
            obj.SetActive(true);
            return obj;
        }

        public void Free(GameObject obj, bool deactivate)
        {
            if (deactivate)
            {
                obj.SetActive(false);
            }
            if (!_free.Contains(obj))
            {
                _free.Push(obj);
            }
        }
    }
}
