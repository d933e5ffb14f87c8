/*
 * Holds the player's session score, saved coin balance, model unlocks and best score, and syncs
 * the best score with a remote table through BmobUtils and, on iPhone, with Game Center. The
 * single instance is built when the type initializes; it registers the user remotely when no
 * object id is stored yet, then seeds default settings. Apart from the score, which lives only in
 * memory and is reset by ClearData, values are read from and written to PlayerPrefs. Later score
 * updates reuse the stored object id.
 */
using Assets.Scripts.Game.Rank;
using Assets.Scripts.Game.UI;
using engine.Ad.UnityAds;
using engine.pools;
using engine.utils;
using engine.utils.bmob.utils;
using FairyGUI;
using GameSDK;
using MiniJSON;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Game.Core
{
    /// <summary>
    /// 游戏玩家
    /// </summary>
    public class GameRole
    {
        /// <summary>
        /// Created eagerly, so remote registration starts when GameRole is first used.
        /// </summary>
        public static GameRole inst = new GameRole();

        /// <summary>
        /// Session score only; the best score is kept apart under MaxScore.
        /// </summary>
        private int _score;

        private int _coinsCnt;

        private Dictionary<int, int> _modelPriceMap = new Dictionary<int, int>();

        private RankDialog _rankDialog;

        /// <summary>
        /// InitUser reads only the best score and user name, so it does not depend on the defaults
        /// that InitConfig seeds afterwards.
        /// </summary>
        private GameRole()
        {
            InitUser();
            InitConfig();
        }

        //得到分数
        public int GetScore()
        {
            return _score;
        }

        public void AddScore(int s)
        {
            _score += s;
        }

        void InitConfig()
        {
            if (!PlayerPrefs.HasKey("isCoinsCnt"))
            {
                PlayerPrefs.SetInt("isCoinsCnt", 0);
            }
            _coinsCnt = PlayerPrefs.GetInt("isCoinsCnt", 0);

            // Every model, IDs 1 to 35, costs 100. GetModelPrice throws for any other ID.
            for (int i = 1; i <= 35; i++)
            {
                _modelPriceMap[i] = 100;           //每辆小车默认单价
            }

            if (!PlayerPrefs.HasKey("isYYModel"))
            {
                // Unlocked IDs are stored between commas; model 1 starts unlocked and selected.
                PlayerPrefs.SetString("isYYModel", ",1,");          //第一辆车默认为选中状态
            }

            if (!PlayerPrefs.HasKey("isSelectModelID"))
            {
                PlayerPrefs.SetInt("isSelectModelID", 1);
            }
        }

        //===========小车相关================
        //得到选中的模型ID
        public int GetSelectModelID()
        {
            return PlayerPrefs.GetInt("isSelectModelID");
        }

        //设置选中的模型ID
        public void SetSelectModelID(int id)
        {
            PlayerPrefs.SetInt("isSelectModelID", id);
        }

        public string GetUnLockModel()
        {
            return PlayerPrefs.GetString("isYYModel");
        }

        public void UnLockModel(int id)
        {
            string unlockedModels = GetUnLockModel();
            // Searching with a comma on each side keeps 1 from matching inside ",13,". Unlocking 5
            // turns ",1," into ",1,5,", and an ID already present is left alone.
            if (unlockedModels.IndexOf("," + id + ",") == -1)
            {
                //如果没解锁
                unlockedModels = unlockedModels + id + ",";
                PlayerPrefs.SetString("isYYModel", unlockedModels);
            }
        }

        public int GetModelPrice(int modelId)
        {
            return _modelPriceMap[modelId];
        }

        public int GetCoinsCnt()
        {
            return PlayerPrefs.GetInt("isCoinsCnt");
        }

        public void AddCoins(int s)
        {
            _coinsCnt += s;
            // Saved at once, so the balance survives a restart.
            PlayerPrefs.SetInt("isCoinsCnt", _coinsCnt);
        }

        public bool CheckGoldIsEnough(int amount)
        {
            // Also true when the balance equals the amount exactly.
            return GetCoinsCnt() >= amount;
        }

        public void SubGold(int amount)
        {
            int g = GetCoinsCnt();
            // Deducts only when the balance covers the amount; with 80 coins and a cost of 100,
            // nothing changes and nothing signals it.
            if (g - amount >= 0)
            {
                g -= amount;
                PlayerPrefs.SetInt("isCoinsCnt", g);
                _coinsCnt = g;
            }
        }

        public void ClearData()
        {
            _score = 0;
        }

        //服务器事件======================
        //初始化用户
        void InitUser()
        {
            string objectId = GetObjectId();
            // Registers only while no object id is stored; after a successful insert, later runs
            // skip this step.
            if (string.IsNullOrEmpty(objectId))
            {
                Dictionary<string, System.Object> ownerUserSub = GetOwnerUser();

                string json = Json.Serialize(ownerUserSub);
                Timers.inst.CallLater((param) =>
                {
                    Timers.inst.StartCoroutine(BmobUtils.Insert("GameScore_D25PK", json, gameScore =>
                    {
                        // The id the server assigns is stored, so later updates go to this record.
                        objectId = System.Convert.ToString(gameScore["objectId"]);
                        PlayerPrefs.SetString("owner_objectId", objectId);
                        if (LG.Debug)
                        {
                            LG.i("初始化用户objectId:" + objectId);
                        }
                    }));
                });
            }
        }

        //设置用户昵称
        public void SetOwnerUserName(string username)
        {
            PlayerPrefs.SetString("owner_username", username);

            Dictionary<string, System.Object> fields = new Dictionary<string, object>();
            fields["username"] = username;

            string objectId = GetObjectId();
            string json = Json.Serialize(fields);
            // The result of the update is ignored.
            Timers.inst.StartCoroutine(BmobUtils.Update("GameScore_D25PK", objectId, json, (txt, err) =>
            {
            }));
        }

        Dictionary<string, object> GetOwnerUser()
        {
            Dictionary<string, object> ownerUserSub = new Dictionary<string, object>();
            // Each record holds the device id, the best score and the display name.
            ownerUserSub["imei"] = G.GetPhoneDeviceId();
            float maxScore = this.GetMaxScore();
            ownerUserSub["score"] = maxScore;
            string username = GetOwnerUserName();
            ownerUserSub["username"] = username;
            return ownerUserSub;
        }

        public string GetOwnerUserName()
        {
            // Falls back to the device name and saves it, so later calls return the same name.
            string ownerUserName = PlayerPrefs.GetString("owner_username", G.GetPhoneName());
            PlayerPrefs.SetString("owner_username", ownerUserName);
            return ownerUserName;
        }

        public int GetMaxScore()
        {
            return EPlayerPrefs.GetInt("MaxScore", 0);
        }

        public void SetMaxScore(int score)
        {
            //设置成功后提交分数到后台
            int curScore = GetMaxScore();
            // A score equal to the stored best also passes, so it is saved and submitted again.
            if (score >= curScore)
            {
                EPlayerPrefs.SetInt("MaxScore", score);     //设置分数
                SubmitScore();      //添加分数
            }
        }

        void SubmitScore()
        {
            Dictionary<string, System.Object> ownerUserSub = GetOwnerUser();
            // Replaces the record's score with the stored best as an int.
            ownerUserSub["score"] = this.GetMaxScore();

            string objectId = GetObjectId();
            string json = Json.Serialize(ownerUserSub);

            // On iPhone, the best score is also reported to the Game Center leaderboard.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                int score = GameRole.inst.GetMaxScore();
                if (LG.Debug)
                {
                    Debug.Log("SubmitScore maxScore:" + score);
                }
                string leader_id = "circle_car_score";
                GameCenterManager.GetInstance().ReportScore(leader_id, score);
            }

            Timers.inst.StartCoroutine(BmobUtils.Update("GameScore_D25PK", objectId, json, (txt, err) =>
            {
            }));
        }

        public string GetObjectId()
        {
            return PlayerPrefs.GetString("owner_objectId", string.Empty);
        }

        //显示安卓内置榜单
        public void ShowRank()
        {
            if (LG.Debug)
            {
                Debug.Log("ShowRank........");
            }

            // Android and the Windows editor use the in-game dialog. Elsewhere, Game Center's
            // board opens when logged in; otherwise an iPhone starts the Game Center manager, and
            // the dialog appears only if the isIosRank switch is on.
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor)
            {
                ShowAndroidRank();
            }
            //如果已经登陆成功
            else if (GameCenterManager.GetInstance().isLoginSuccess)
            {
                GameCenterManager.GetInstance().ShowLeaderboard();
            }
            else
            {
                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    GameCenterManager.GetInstance().Start();
                }
                if (Param.inst.isTrueOrFalse("isIosRank"))     //ios排行开关
                {
                    ShowAndroidRank();
                }
            }
        }

        public bool IsRankDialogShowing()
        {
            // False until a dialog has been created.
            if (_rankDialog == null) return false;

            return _rankDialog.isShowing;
        }

        public void HideAndroidRank()
        {
            if (_rankDialog != null)
            {
                _rankDialog.Hide();
            }
        }

        void ShowAndroidRank()
        {
            // Built on first use and then reused.
            if (_rankDialog == null)
            {
                _rankDialog = new RankDialog("GameScore_D25PK");
            }
            _rankDialog.Show();
        }
    }
}
