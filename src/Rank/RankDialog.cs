/*
 * A FairyGUI window that shows a leaderboard read from a Bmob table, plus the current player's own
 * name and best score. OnInit builds the widgets once; each OnShown first fills the player panel
 * from local GameRole values and then starts two coroutine requests. One is an SQL query for the
 * player's own row; the other fetches up to 100 rows with a positive score. Results land in
 * usersList, and setting the list's numItems makes FairyGUI call RenderListItem for each row. A
 * rename dialog's callback and Close both work on that same shared list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Assets.Scripts.Game.Core;
using engine;
using engine.utils;
using engine.utils.bmob.utils;
using FairyGUI;
using MiniJSON;
using UnityEngine;

namespace Assets.Scripts.Game.Rank
{
    /// <summary>
    /// 排行榜弹窗
    /// </summary>
    public class RankDialog:Window
    {
        /// <summary>
        /// Event name that Close broadcasts, with the argument 1.
        /// </summary>
        public const string E_CloseRankDialog = "E_CloseRankDialog";
        private GList _rankList;
        private Controller _loadingStatus;
        private GComponent _ownerPanel;
        private GTextField _ownerBestScoreTxt;
        private GButton _updateNameBtn;
        private GTextField _ownerUserName;
        private GGraph _modalBg;
        private SetUserNameDialog _setUserNameDialog;
        /// <summary>
        /// Default table name, which the constructor always replaces with its argument.
        /// </summary>
        private String tableName = "GameScore";
        /// <summary>
        /// 用户排名数据列表
        /// </summary>
        private List<Dictionary<String, Object>> usersList = new List<Dictionary<string, object>>();
        /// <summary>
        /// Set in LoadTop100User to the very dictionary stored in usersList for this player, so the
        /// rename written into it by SetNameCallback appears in the list when it re-renders.
        /// </summary>
        private Dictionary<String, Object> ownerMap = new Dictionary<string, object>();
        public RankDialog(String tname)
        {
            this.tableName = tname;
        }
        protected override void OnInit()
        {
            // Must run before CreateObject so that list items are built as RankItem, which
            // RenderListItem casts to.
            UIObjectFactory.SetPackageItemExtension(UIPackage.GetItemURL("UI","RankItem"),typeof (RankItem));
            contentPane = UIPackage.CreateObject("UI", "RankDialog").asCom;
            // The window is 70% of the screen; a 1920x1080 screen gives 1344x756.
            float width = UnityEngine.Screen.width*0.7f;
            float height = UnityEngine.Screen.height*0.7f;
            SetSize(width, height);
            Center();
            this.contentPane.GetChild("closeBtn").onClick.Add(Close);
            this._modalBg = this.contentPane.GetChild("modalBg").asGraph;
            this._modalBg.visible = true;
            this._modalBg.size = new Vector2(GRoot.inst.width, GRoot.inst.height);
            // Centres the full-root backdrop on the window, giving negative offsets: for a
            // 1920-wide root and a 1344-wide window, x = 672 - 960 = -288.
            this._modalBg.x = this.width/2 - this._modalBg.width/2;
            this._modalBg.y = this.height/2 - this._modalBg.height/2;
            this._modalBg.onClick.Add(Close);
            this._rankList = this.contentPane.GetChild("rankList").asList;
            this._rankList.itemRenderer = RenderListItem;
            // Zero rows until data arrives, so nothing renders yet.
            this._rankList.numItems = 0;
            // Index 0 is shown while loading (set in OnShown) and index 1 once the top list has
            // arrived.
            this._loadingStatus = contentPane.GetController("LoadingStatus");
            this._ownerPanel = this.contentPane.GetChild("ownerPanel").asCom;
            this._updateNameBtn = this._ownerPanel.GetChild("updateNameBtn").asButton;
            this._updateNameBtn.onClick.Add(ShowUpdateUserNameDialog);
            this._ownerUserName = this._ownerPanel.GetChild("ownerUserName").asTextField;
            this._ownerBestScoreTxt = this._ownerPanel.GetChild("ownerBestScoreTxt").asTextField;
        }

        private void ShowUpdateUserNameDialog()
        {
            // The dialog is created once and reused, so the callback is bound only once.
            if (_setUserNameDialog == null)
            {
                _setUserNameDialog = new SetUserNameDialog();
                _setUserNameDialog.callback = SetNameCallback;
            }
            _setUserNameDialog.Show();
        }

        /// <summary>
        /// 玩家名称修改完成后的回调
        /// </summary>
        private void SetNameCallback()
        {
              string ownerUserName = GameRole.inst.GetOwnerUserName();
              this._ownerUserName.text = ownerUserName;
              //更新本地的名字
              ownerMap["username"] = ownerUserName;
              //刷新列表显示数据
              this._rankList.numItems = usersList.Count;
        }

        #region 设置排名列表

        private void RenderListItem(int index,GObject obj)
        {
            // Rows beyond the current data are left unchanged.
            if (index < usersList.Count)
            {
                RankItem item = obj as RankItem;
                Dictionary<String,Object> map = usersList[index];
                String score = string.Empty;
                String userName = string.Empty;
               
                // Ranks are 1-based and follow list position, so equal scores still get
                // consecutive ranks (e.g. 1 and 2).
                int order = index + 1;
                Object result;
                // A missing key leaves that field as an empty string.
                if (map.TryGetValue("score",out result))
                {
                     score = result.ToString();
                }
                if (map.TryGetValue("username",out result))
                {
                    userName = result.ToString();
                }
                item.SetData(order,userName,score);
            }
        }
        #endregion

        #region 加载玩家自己的数据
        protected override void OnShown()
        {
            // Local values are shown at once and are overwritten if LoadOwnerScore finds a row.
            this._loadingStatus.selectedIndex = 0;
            this._ownerUserName.text = GameRole.inst.GetOwnerUserName();
            this._ownerBestScoreTxt.text = GameRole.inst.GetMaxScore() + "";
            LoadOwnerScore();
            LoadTop100User();
        }

        /// <summary>
        /// 只保留字母和数字，避免查询语句被注入
        /// </summary>
        private static String SanitizeObjectId(String objId)
        {
            // Null or empty input yields an empty id, so the query matches objectId=''.
            if (String.IsNullOrEmpty(objId))
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder(objId.Length);
            foreach (char c in objId)
            {
                // Unicode letters count too; for example "ab-12" becomes "ab12".
                if (Char.IsLetterOrDigit(c))
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        private void LoadOwnerScore()
        {
            String objId = GameRole.inst.GetObjectId();
            // The callback checks only that txt is non-empty and does not look at err.
            GameEngine.inst.StartCoroutine(BmobUtils.Sql(
                "select username,score from " + this.tableName + " where objectId='" + SanitizeObjectId(objId) + "'", string.Empty, delegate(string txt, string err)
                    {
                        if (LG.Debug)
                        {
                            LG.i("LoadOwnerUser:" + txt);
                        }
                        if (!String.IsNullOrEmpty(txt))
                        {
                            Dictionary<string, Object> rsDict = Json.Deserialize(txt) as Dictionary<string,Object>;
                            List<Object> results = rsDict["results"] as List<Object>;
                            // With no matching row, the local values from OnShown stay.
                            if (results.Count > 0)
                            {
                                Dictionary<String, Object> map = results[0] as Dictionary<string, Object>;
                                _ownerBestScoreTxt.text = map["score"] + string.Empty;
                                _ownerUserName.text = map["username"] + string.Empty;
                            } 
                        }
                    }));
        }
        #endregion

        #region 加载100用户

        private void LoadTop100User()
        {
            // Emptying the list first keeps the display blank while the request runs.
            this.usersList.Clear();

            _rankList.numItems = 0;

            // The filter keeps scores above 0; results are sorted by score descending, then by
            // username ascending, and capped at 100 rows.
            GameEngine.inst.StartCoroutine(BmobUtils.Find(tableName, "{\"score\":{\"$gt\":0}}", "order=-score,username&count=100", delegate(string txt, string err)
            {

                if (LG.Debug)
                {
                    LG.i("LoadScore Find...begin." + txt);
                }
                if (String.IsNullOrEmpty(err))
                {
                    Dictionary<string, Object> rsDict = Json.Deserialize(txt) as Dictionary<string, Object>;
                    List<Object> results = rsDict["results"] as List<Object>;
                    // Each answer replaces the list, so a request still running adds no rows twice.
                    this.usersList.Clear();
                    for (var i = 0; i < results.Count; i++)
                    {
                        Dictionary<String, Object> map = results[i] as Dictionary<string, Object>;
                        this.usersList.Add(map);

                        String objid = map["objectId"] + string.Empty;
                        // Only the local id is trimmed before comparing; if no row matches,
                        // ownerMap keeps its previous value.
                        if (GameRole.inst.GetObjectId().Trim() == objid)
                        {
                            ownerMap = map;
                        }
                    }
                    // Setting numItems re-renders every row through RenderListItem.
                    _rankList.numItems = usersList.Count;
                    _loadingStatus.selectedIndex = 1;
                }
               
            }));

        }
        #endregion

        private void Close()
        {
            // The data is dropped on close, so the next OnShown reloads it from the server.
            this.usersList.Clear();
            Hide();
            G.SendEvent(E_CloseRankDialog, 1);
        }

      
    }
}
