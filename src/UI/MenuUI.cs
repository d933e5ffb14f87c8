/*
 * Runs the start and end menu. It shows the last and best score, steps through car models 1..35
 * with prev and next, and buys or selects the shown model with use. Start hides the menu and hands
 * over to MainUI and GameManager. Player data is read and written only through GameRole, and
 * _modelID keeps the model on show between clicks.
 */
using Assets.Scripts.Game.Core;
using engine.utils;
using FairyGUI;
using UnityEngine;

namespace Assets.Scripts.Game.UI
{
    //开始和结束菜单
    public class MenuUI : MonoBehaviour
    {
        public static MenuUI inst;

        private GComponent _view;

        private int _modelID;       //显示的小车模型

        void Awake()
        {
            inst = this;
            // There is no AddPackage here; the view relies on MainUI's Awake having loaded the UI
            // package.
            _view = UIPackage.CreateObject("UI", "MenuUI").asCom;
            _view.visible = false;
            GRoot.inst.AddChild(_view);

            _view.GetChild("startBtn").onClick.Add(() =>
            {
                // Order: the menu hides, the game screen shows with the current coin count, then
                // the game starts.
                HideUI();
                MainUI.inst.ShowUI();
                MainUI.inst.UpdateCoins();
                GameManager.inst.StartGame();
            });
            _view.GetChild("rankBtn").onClick.Add(() => GameRole.inst.ShowRank());
            _view.GetChild("prevBtn").onClick.Add(() => ShowModel(_modelID - 1));
            _view.GetChild("nextBtn").onClick.Add(() => ShowModel(_modelID + 1));
            _view.GetChild("useBtn").onClick.Add(UseModel);
        }

        void Start()
        {
            // The menu first shows in Start rather than Awake, after the Awake calls of the other
            // scene objects have run.
            ShowUI();
        }

        public void ShowUI()
        {
            _view.visible = true;
            // Both scores and the shown model are refreshed every time the menu opens, e.g. after
            // a round.
            _view.GetChild("scoreTxt").text = GameRole.inst.GetScore().ToString();
            _view.GetChild("bestTxt").text = GameRole.inst.GetMaxScore().ToString();
            ShowModel(GameRole.inst.GetSelectModelID());
        }

        public void HideUI()
        {
            _view.visible = false;
        }

        bool IsUnLock(int id)
        {
            // Searching for ",id," keeps 5 from matching inside ",15,", so each stored id needs a
            // comma on both sides.
            return GameRole.inst.GetUnLockModel().IndexOf("," + id + ",") != -1;
        }

        //显示模型1..35，首尾相接
        void ShowModel(int id)
        {
            // Wraps at the ends: 0 gives (0 + 34) % 35 + 1 = 35, 36 gives 70 % 35 + 1 = 1, and
            // 1..35 map to themselves.
            _modelID = (id + 34) % 35 + 1;
            // The label is the price unless the model is selected or already unlocked.
            string state = GameRole.inst.GetModelPrice(_modelID).ToString();
            if (_modelID == GameRole.inst.GetSelectModelID())
            {
                state = "selected";
            }
            else if (IsUnLock(_modelID))
            {
                state = "unlocked";
            }
            _view.GetChild("carTxt").text = "Car" + _modelID + " " + state;
            _view.GetChild("coinsTxt").text = GameRole.inst.GetCoinsCnt().ToString();
        }

        //已解锁则选中，否则金币够就购买
        void UseModel()
        {
            // A locked model costs its price. With too little gold nothing changes; otherwise gold
            // is taken and then the model is unlocked. An unlocked model goes straight to
            // selection.
            if (!IsUnLock(_modelID))
            {
                int price = GameRole.inst.GetModelPrice(_modelID);
                if (!GameRole.inst.CheckGoldIsEnough(price))
                {
                    return;
                }
                GameRole.inst.SubGold(price);
                GameRole.inst.UnLockModel(_modelID);
            }
            GameRole.inst.SetSelectModelID(_modelID);
            // Applies the choice to the player's car, then redraws the label, which now reads
            // selected.
            GameManager.inst.SetPlayerModelID();
            ShowModel(_modelID);
        }
    }
}
