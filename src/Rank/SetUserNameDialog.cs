/*
 * Asks the player for a user name in a window built from the UI package's SetUserNameDialog view
 * and centred. Pressing OK saves the trimmed name to GameRole, hides the window and calls back.
 */
using Assets.Scripts.Game.Core;
using FairyGUI;

namespace Assets.Scripts.Game.Rank
{
    /// <summary>
    /// 修改玩家昵称弹窗
    /// </summary>
    public class SetUserNameDialog : Window
    {
        public EventCallback0 callback;

        protected override void OnInit()
        {
            contentPane = UIPackage.CreateObject("UI", "SetUserNameDialog").asCom;
            Center();
            contentPane.GetChild("okBtn").onClick.Add(OnOk);
        }

        //空名字不保存，弹窗不关
        private void OnOk()
        {
            string name = contentPane.GetChild("nameInput").text.Trim();
            if (name.Length == 0)
            {
                return;
            }
            GameRole.inst.SetOwnerUserName(name);
            Hide();
            // The callback is called with no null check, so it must be set before OK is pressed.
            callback();
        }
    }
}
