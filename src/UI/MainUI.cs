/*
 * Builds the in-game screen from the UI package's MainUI view, hidden until ShowUI. It wires the
 * screen's buttons to GameManager: pause and continue, fast and brake while held, and revive after
 * an ad or skip to game over. Other code reaches it through the static inst to refresh score and
 * coins from GameRole, or to show the tips, the pause dialog and the revive panel.
 */
using Assets.Scripts.Game.Core;
using engine.Ad.UnityAds;
using FairyGUI;
using UnityEngine;

namespace Assets.Scripts.Game.UI
{
    //游戏中界面
    public class MainUI : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; a later instance would take over inst.
        /// </summary>
        public static MainUI inst;

        private GComponent _view;

        private GTextField _scoreTxt;

        private GTextField _coinsTxt;

        private GObject _operTips;

        private GObject _pauseDialog;

        private GObject _revivePanel;

        void Awake()
        {
            inst = this;
            // The UI package is loaded here, and MenuUI's Awake builds its view from the same
            // package. MainUI must therefore be created first, as Host does.
            UIPackage.AddPackage("UI");
            _view = UIPackage.CreateObject("UI", "MainUI").asCom;
            _view.visible = false;
            GRoot.inst.AddChild(_view);

            _scoreTxt = _view.GetChild("scoreTxt").asTextField;
            _coinsTxt = _view.GetChild("coinsTxt").asTextField;
            _operTips = _view.GetChild("operTips");
            // Tapping the tips hides them; ShowOperTips brings them back.
            _operTips.onClick.Add(() => _operTips.visible = false);
            _pauseDialog = _view.GetChild("pauseDialog");
            _revivePanel = _view.GetChild("fhPanel");

            _view.GetChild("pauseBtn").onClick.Add(() => GameManager.inst.Pause());
            // Hides the dialog before the game resumes.
            _pauseDialog.asCom.GetChild("continueBtn").onClick.Add(() =>
            {
                HidePauseDialog();
                GameManager.inst.ContinueGame();
            });

            GObject fastBtn = _view.GetChild("fastBtn");
            // Holding either button changes the player's speed, and releasing either one calls
            // ResetMoveSpeed, so speed returns to normal on any release.
            fastBtn.onTouchBegin.Add(() => GameManager.inst.PlayerFast());
            fastBtn.onTouchEnd.Add(() => GameManager.inst.ResetMoveSpeed());
            GObject brakeBtn = _view.GetChild("brakeBtn");
            brakeBtn.onTouchBegin.Add(() => GameManager.inst.PlayerBrake());
            brakeBtn.onTouchEnd.Add(() => GameManager.inst.ResetMoveSpeed());

            //看广告复活
            _revivePanel.asCom.GetChild("fhBtn").onClick.Add(() => UAds.Show(seen =>
            {
                // The panel closes and Revive runs only when the ad is reported as seen. Otherwise
                // the panel stays up for another try or a skip.
                if (seen)
                {
                    _revivePanel.visible = false;
                    GameManager.inst.Revive();
                }
            }));
            _revivePanel.asCom.GetChild("skipBtn").onClick.Add(() =>
            {
                // Skipping closes the panel and moves to the game-over screen through GameManager.
                _revivePanel.visible = false;
                GameManager.inst.ShowGameOverUI();
            });
        }

        public void ShowUI()
        {
            _view.visible = true;
        }

        public void HideUI()
        {
            _view.visible = false;
        }

        public void UpdateScore()
        {
            _scoreTxt.text = GameRole.inst.GetScore().ToString();
        }

        public void UpdateCoins()
        {
            _coinsTxt.text = GameRole.inst.GetCoinsCnt().ToString();
        }

        public void ShowOperTips()
        {
            _operTips.visible = true;
        }

        public void ShowPauseDialog()
        {
            _pauseDialog.visible = true;
        }

        public void HidePauseDialog()
        {
            _pauseDialog.visible = false;
        }

        public void ShowReviveBtn()
        {
            _revivePanel.visible = true;
        }
    }
}
