/*
 * Runs the gameplay loop of a circular-road car game: it reads spawn points from child transforms,
 * pools enemy cars and coins, and ticks every running car and coin from its own Update. StartGame
 * returns everything to the pools, resets the score, sets the Run state and then starts three
 * coroutines that spawn ring cars, straight-line cars and coins; each loop exits once the state is
 * no longer Run. GameOver waits two seconds and then either offers a revive or shows the menu.
 * Revive frees only collided cars and restarts the coroutines without resetting the score. Pause
 * stops this Update and, through Time.timeScale, every scaled wait.
 */
using Assets.Scripts.Game.UI;
using engine.pools;
using engine.utils;
using engine.utils.bmob.utils;
using FairyGUI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Game.Core
{
    //游戏总管理
    public class GameManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so other scripts can reach the manager only after this object has awoken.
        /// </summary>
        public static GameManager inst;

        [HideInInspector]
        public Transform _transform;

        /// <summary>
        /// Holds the active pooled enemy cars; the player car is kept in _player and never added
        /// here.
        /// </summary>
        public List<Enemy> _enemyList = new List<Enemy>();        //敌机列表

        /// <summary>
        /// Coins stay listed after they stop running; GetCoinsCnt counts only those with _isRun
        /// set.
        /// </summary>
        public List<Coins> _coinsList = new List<Coins>();

        /// <summary>
        /// Start sets None, StartGame and Revive set Run, and GameOver sets GameOver; spawning and
        /// enemy and coin ticking happen only in Run.
        /// </summary>
        public GameState _gameState;      //游戏状态

        public Transform _enemyCirclePoint;       //敌人圈终点位置

        public Transform _playerCirclePoint;       //玩家圈终点位置

        public Enemy _player;     //玩家

        /// <summary>
        /// Both pools are built once in InitData and never replaced.
        /// </summary>
        private GameObjectPool _enemyPool;      //敌机对象池

        private GameObjectPool _coinsPool;      //金币对象池

        private List<Transform> _enemyCreatePoint = new List<Transform>();   //敌人创建点

        private List<Transform> _playerCreatePoint = new List<Transform>();    //玩家创建点

        private List<Transform> _coinsCreatePoint = new List<Transform>();    //金币创建点

        /// <summary>
        /// Filled from the first two children of EnemyLinePoint.
        /// </summary>
        private Transform[] _enemyLinePoint = new Transform[2];      //直线创建点

        /// <summary>
        /// Kept apart from _gameState: while this is true, Update ticks nothing, even in Run.
        /// </summary>
        public bool _isPause = false;       //是否暂停

        /// <summary>
        /// The inspector keeps this at 1 or more, which the modulo in WaitCreateCircleEnemy needs.
        /// </summary>
        [Range(1, 100)]
        public int scoreToAddCar = 5;       //多少积分添加一辆车

        void Awake()
        {
            inst = this;
            _transform = base.transform;
        }

        /// <summary>
        /// InitData must run first, because CreatePlayer reads _playerCreatePoint and
        /// _playerCirclePoint.
        /// </summary>
        void Start()
        {
            _gameState = GameState.None;

            InitData();
            CreatePlayer();     //创建玩家车
        }

        //=========================开始游戏==============================
        public void StartGame()
        {
            Sounds.inst.PlayBgMusic("UI", "city-traffic");

            // The first game uses the player placed in Start; after a game over, the player is
            // placed again at a new random point.
            if (_gameState == GameState.GameOver)
            {
                CreatePlayer();
            }

            // Every listed enemy and coin goes back to its pool before the lists are cleared, so
            // nothing carries over into the new round.
            for (int i = 0; i < _enemyList.Count; i++)
            {
                Enemy enemy = _enemyList[i];
                Free(enemy);
            }

            for (int i = 0; i < _coinsList.Count; i++)
            {
                Coins coins = _coinsList[i];
                Free(coins);
            }

            _enemyList.Clear();

            _coinsList.Clear();

            GameRole.inst.ClearData();

            MainUI.inst.UpdateScore();     //刷新分数

            // Must be set before the coroutines start, because each one checks for Run and would
            // exit at once otherwise.
            _gameState = GameState.Run;     //游戏运行

            StartCoroutine(WaitCreateCircleEnemy(1f));     //创建圆环敌人

            StartCoroutine(WaitCreateLineEnemy());     //创建直线敌人

            StartCoroutine(WaitCreateCoins());      //创建金币

            //===========第一次游戏创建提醒==================
            int isFirstShowOperTip = PlayerPrefs.GetInt("isFirstShowOperTip", 0);
            // The key stays 0 only until the tips have been shown, so they appear on the first
            // game only.
            if (isFirstShowOperTip == 0)
            {
                MainUI.inst.ShowOperTips();
                PlayerPrefs.SetInt("isFirstShowOperTip", 1);
            }
            //===========第一次游戏创建提醒==================

            MainUI.inst.HidePauseDialog();

            _isPause = false;

            // Undoes Pause, which set the time scale to zero.
            Time.timeScale = 1f;
        }

        //===========随机敌人模型=================
        public int GetRandModelID()
        {
            // Integer Random.Range excludes the upper bound, so IDs run from 1 to 35, the same IDs
            // GameRole prices.
            int max = 36;       //不包含
            return Random.Range(1, max);
        }

        //创建金币
        void CreateCoins()
        {
            // Places one coin at each coin point; with three points, three coins appear at once.
            for (int i = 0; i < _coinsCreatePoint.Count; i++)
            {
                GameObject obj = _coinsPool.Obtain();
                Coins _coins = obj.GetComponent<Coins>();
                Transform pos = _coinsCreatePoint[i];
                _coins._transform.position = pos.position;
                _coins.ShowCoins();

                // The pool can return a coin that is still listed from an earlier wave, so each
                // coin is listed only once.
                if (!_coinsList.Contains(_coins))
                {
                    _coinsList.Add(_coins);
                }
            }
        }

        //首次数据初始化已经从gameobject上获取
        void InitData()
        {
            //敌人创建点
            Transform createPoint = _transform.Find("EnemyCreatePoint");
            // Find returns null when a named child is missing, and this loop then throws.
            for (int i = 0; i < createPoint.childCount; i++)
            {
                Transform trans = createPoint.GetChild(i);
                _enemyCreatePoint.Add(trans);
            }

            //玩家创建点
            Transform playerCreatePoint = _transform.Find("PlayerCreatePoint");
            for (int i = 0; i < playerCreatePoint.childCount; i++)
            {
                Transform trans = playerCreatePoint.GetChild(i);
                _playerCreatePoint.Add(trans);
            }

            Transform coinsCreatePoint = _transform.Find("CreateCoinsPoint");
            for (int i = 0; i < coinsCreatePoint.childCount; i++)
            {
                Transform trans = coinsCreatePoint.GetChild(i);
                _coinsCreatePoint.Add(trans);
            }

            // EnemyLinePoint needs at least two children, or GetChild throws.
            Transform enemyLinePoint = _transform.Find("EnemyLinePoint");
            _enemyLinePoint[0] = enemyLinePoint.GetChild(0);
            _enemyLinePoint[1] = enemyLinePoint.GetChild(1);

            //圆环终点
            _enemyCirclePoint = _transform.Find("C2");

            _playerCirclePoint = base.transform.Find("P1");

            if (_enemyPool == null)
                _enemyPool = Pools.Create("P_enemyPool", Resources.Load<GameObject>("Enemy"), 50, 200);

            if (_coinsPool == null)
            {
                GameObject model = Resources.Load<GameObject>("Model/Coins");
                _coinsPool = Pools.Create("P_coinsPool", model, 50, 200);
            }
        }

        //获得随机敌人创建点
        Transform GetRandEnemyCreatePoint()
        {
            int index = Random.Range(0, _enemyCreatePoint.Count);
            return _enemyCreatePoint[index];
        }

        //创建圆环敌机
        void CreateCircleEnemy()
        {
            Transform pos = GetRandEnemyCreatePoint();      //获得随机创建点
            GameObject obj = _enemyPool.Obtain();
            Enemy enemy = obj.GetComponent<Enemy>();
            enemy._transform.position = Vector3.zero;
            enemy._transform.rotation = Quaternion.identity;
            enemy.SetModelID(GetRandModelID());
            enemy._transform.position = pos.position;
            enemy._isPlayer = false;

            // Each car goes up or down with even odds; a down car's yaw is turned by 180 degrees.
            if (Random.value >= 0.5f)
            {
                enemy._moveDir = Vector3.up;
                enemy._transform.eulerAngles = new Vector3(pos.eulerAngles.x, pos.eulerAngles.y, pos.eulerAngles.z);
            }
            else
            {
                enemy._moveDir = Vector3.down;
                enemy._transform.eulerAngles = new Vector3(pos.eulerAngles.x, pos.eulerAngles.y + 180, pos.eulerAngles.z);
            }

            enemy._moveType = MoveType.Circle;
            enemy.Run(_enemyCirclePoint.position);
            _enemyList.Add(enemy);
        }

        /// <summary>
        /// Counts only running cars of the given move type; cars still listed after they stop are
        /// ignored.
        /// </summary>
        int GetEnemyCount(MoveType moveType)
        {
            int cnt = 0;
            for (int i = 0; i < _enemyList.Count; i++)
            {
                Enemy enemy = _enemyList[i];
                if (enemy._isRun && enemy._moveType == moveType)
                {
                    cnt++;
                }
            }
            return cnt;
        }

        //创建直线敌机
        void CreateLineEnemy()
        {
            Transform endPos = _enemyLinePoint[Random.Range(0, _enemyLinePoint.Length)];
            GameObject obj = _enemyPool.Obtain();
            Enemy enemy = obj.GetComponent<Enemy>();
            enemy._isPlayer = false;
            enemy._transform.localRotation = Quaternion.identity;
            enemy._transform.position = endPos.position;
            enemy.SetModelID(GetRandModelID());
            enemy._moveType = MoveType.Line;

            // Cars starting on the positive-z side get _isTopDir false; cars at z 0 or below get
            // true.
            if (endPos.position.z > 0)
            {
                enemy._isTopDir = false;
            }
            else
            {
                enemy._isTopDir = true;
            }

            enemy._transform.eulerAngles = new Vector3(endPos.eulerAngles.x, endPos.eulerAngles.y, endPos.eulerAngles.z);
            enemy.Run(Vector3.zero);
            _enemyList.Add(enemy);
        }

        //=====================释放资源==============
        public void Free(Enemy enemy)
        {
            // Made kinematic, so physics no longer moves the car while it sits in the pool.
            enemy._rigidbody.isKinematic = true;
            _enemyPool.Free(enemy._gameObject, true);     //释放资源
        }

        /// <summary>
        /// Only drops the car from the list; it does not return it to the pool.
        /// </summary>
        public void RemoveEnemy(Enemy enemy)
        {
            _enemyList.Remove(enemy);
        }

        //释放金币
        public void Free(Coins coins)
        {
            _coinsPool.Free(coins._gameObject, true);
        }

        //==============创建玩家===================
        void CreatePlayer()
        {
            int index = Random.Range(0, _playerCreatePoint.Count);
            Transform endPos = _playerCreatePoint[index];

            // Needs a scene object named Player that carries an Enemy component; the player is
            // reused, not pooled.
            GameObject obj = GameObject.Find("Player");
            _player = obj.GetComponent<Enemy>();
            _player._transform.position = endPos.position;
            _player._isPlayer = true;

            if (Random.value >= 0.5f)
            {
                _player._moveDir = Vector3.up;
                _player._transform.eulerAngles = new Vector3(endPos.eulerAngles.x, endPos.eulerAngles.y, endPos.eulerAngles.z);
            }
            else
            {
                _player._moveDir = Vector3.down;
                _player._transform.eulerAngles = new Vector3(endPos.eulerAngles.x, endPos.eulerAngles.y + 180, endPos.eulerAngles.z);
            }

            // The model is the one GameRole has saved as selected, which defaults to 1.
            int modelid = GameRole.inst.GetSelectModelID();
            _player.SetModelID(modelid);
            _player._moveType = MoveType.Circle;
            _player.Run(_playerCirclePoint.position);
        }

        //设置选中小车的模型
        public void SetPlayerModelID()
        {
            if (_player != null)
            {
                int modelid = GameRole.inst.GetSelectModelID();
                _player.SwitchModel(modelid);
            }
        }

        //==============开始随机创建线性敌人===================
        IEnumerator WaitCreateLineEnemy()
        {
            // The first line car comes 4 to 8 seconds after the start; later checks run every 5 to
            // 10 seconds.
            yield return new WaitForSeconds(Random.Range(4f, 8f));

            while (_gameState == GameState.Run)
            {
                //判断当前有多少直线敌机
                int lineEnemyCnt = GetEnemyCount(MoveType.Line);
                // Caps the line cars: when two are already running, this pass creates none.
                if (lineEnemyCnt < 2)
                {
                    CreateLineEnemy();      //创建直线敌机
                }

                yield return new WaitForSeconds(Random.Range(5f, 10f));
                if (_gameState != GameState.Run)
                {
                    break;
                }
            }
        }
        //==============开始随机创建敌人===================
        IEnumerator WaitCreateCircleEnemy(float firstDelay = 0f)
        {
            // StartGame passes 1 second and Revive passes 2.
            yield return new WaitForSeconds(firstDelay);

            // A new round with score 0, or a ring with no running car, gets one car at once; after
            // a revive that kept the score and left cars running, none is added here.
            int lastScore = GameRole.inst.GetScore();

            if (LG.Debug)
            {
                Debug.Log("lastScore:" + GameRole.inst.GetScore());
            }

            //不是继续
            if (lastScore == 0 || GetEnemyCount(MoveType.Circle) <= 0)
            {
                CreateCircleEnemy();
            }

            while (_gameState == GameState.Run)
            {
                // Adds a car each time the score reaches a new multiple of scoreToAddCar; with 5,
                // the scores 5, 10 and 15 each add one. Checks run every 0.1 seconds, so a
                // multiple passed over between two checks, such as going from 9 to 11, adds
                // nothing until 15.
                if (GameRole.inst.GetScore() > lastScore && GameRole.inst.GetScore() % scoreToAddCar == 0)      //多少分添加一辆车
                {
                    CreateCircleEnemy();
                    lastScore = GameRole.inst.GetScore();
                }

                yield return _wait01s;
                if (_gameState != GameState.Run)
                {
                    break;
                }
            }
        }

        //创建金币
        IEnumerator WaitCreateCoins()
        {
            // Waits 3 to 5 seconds, then spawns a full wave only when no coin is still running.
            while (_gameState == GameState.Run)
            {
                yield return new WaitForSeconds(Random.Range(3f, 5f));
                if (_gameState != GameState.Run)
                {
                    break;
                }

                if (GetCoinsCnt() == 0)
                {
                    CreateCoins();
                }
            }
        }

        /// <summary>
        /// One cached 0.1-second wait, reused by every pass of WaitCreateCircleEnemy.
        /// </summary>
        WaitForSeconds _wait01s = new WaitForSeconds(0.1f);

        //获得当前金币数量
        int GetCoinsCnt()
        {
            int cnt = 0;
            for (int i = 0; i < _coinsList.Count; i++)
            {
                Coins coins = _coinsList[i];
                if (coins._isRun)
                {
                    cnt++;
                }
            }
            return cnt;
        }

        //刷新金币
        public void UpdateCoins()
        {
            MainUI.inst.UpdateCoins();
        }

        //游戏结束
        public void GameOver()
        {
            // Ends all three spawn loops at their next wake and stops Update from ticking enemies
            // and coins.
            _gameState = GameState.GameOver;     //游戏结束

            // Runs once, after two seconds; when an ad is ready and the remote parameter allows
            // it, the revive button is shown instead of the game-over screen.
            Timers.inst.Add(2f, 1, e =>
            {
                //显示分享看广告复活按钮
                if (engine.Ad.UnityAds.UAds.IsReady() && Param.inst.RandAdParams("use_rand_fh"))
                {
                    MainUI.inst.ShowReviveBtn();
                    return;
                }
                ShowGameOverUI();
            });
        }

        //消除撞击敌机
        public void Revive()
        {
            // Walks backwards so RemoveAt does not skip the entry after a removed one; only cars
            // flagged as collided are freed.
            for (int i = _enemyList.Count - 1; i >= 0; i--)
            {
                Enemy enemy = _enemyList[i];
                if (enemy._isCollision)
                {
                    Free(enemy);
                    _enemyList.RemoveAt(i);
                }
            }

            // Score and remaining cars are kept; only the player is placed again.
            if (_gameState == GameState.GameOver)
            {
                CreatePlayer();
            }

            _gameState = GameState.Run;

            StartCoroutine(WaitCreateCircleEnemy(2f));

            StartCoroutine(WaitCreateLineEnemy());

            StartCoroutine(WaitCreateCoins());      //创建金币


            MainUI.inst.HidePauseDialog();

            _isPause = false;

            Time.timeScale = 1f;
        }

        //显示游戏结束界面
        public void ShowGameOverUI()
        {
            int curScore = GameRole.inst.GetScore();
            
            // The best score is stored and sent only when this score is at least the stored best.
            GameRole.inst.SetMaxScore(curScore);    //先添加积分

            MainUI.inst.HideUI();
            MenuUI.inst.ShowUI();
        }

        //暂停游戏
        public void Pause()
        {
            ResetMoveSpeed();        //恢复移动速度

            _isPause = true;

            // A zero time scale also stalls the coroutines' WaitForSeconds, which run on scaled
            // time.
            Time.timeScale = 0f;

            MainUI.inst.ShowPauseDialog();
        }

        //废弃
        public void ContinueGame()
        {
            // Resumes time and Update without hiding the pause dialog.
            Time.timeScale = 1f;
            _isPause = false;
        }

        //锁屏时设置为暂停游戏
        public void OnApplicationPause(bool pause)
        {
            // Only moving to the background pauses; returning does not resume the game.
            if (pause)
            {
                Pause();
            }
        }

        void Update()
        {
            // While paused, nothing is ticked, the player included.
            if (_isPause) return;

            if (_gameState == GameState.Run)
            {
                // Loops run backwards, so removing the current entry during UpdateLogic does not
                // skip the next one.
                for (int i = _enemyList.Count - 1; i >= 0; i--)
                {
                    Enemy enemy = _enemyList[i];
                    if (enemy._isRun)
                    {
                        enemy.UpdateLogic();            //开始更新敌机
                    }
                }

                for (int i = _coinsList.Count - 1; i >= 0; i--)
                {
                    Coins coins = _coinsList[i];
                    if (coins._isRun)
                    {
                        coins.UpdateLogic();
                    }
                }
            }

            // The player is ticked whenever it runs, even outside Run.
            if (_player != null)
            {
                if (_player._isRun)
                {
                    _player.UpdateLogic();      //玩家逻辑
                }
            }
        }

        //结束加速状态
        public void ResetMoveSpeed()
        {
            // The speed controls act only during Run and only when a player exists.
            if (_gameState == GameState.Run)
            {
                if (_player != null)
                {
                    _player.ResetMoveSpeed();
                }
            }
        }

        //玩家加速
        public void PlayerFast()
        {
            if (_gameState == GameState.Run)
            {
                if (_player != null)
                {
                    _player.Fast();
                }
            }
        }

        //玩家设置为减速
        public void PlayerBrake()
        {
            if (_gameState == GameState.Run)
            {
                if (_player != null)
                {
                    Sounds.inst.PlayOneShotSound("UI", "car-break");
                    _player.Brake();
                }
            }
        }
    }
}
