/*
 * A rank list row: SetData fills its orderTxt, nameTxt and scoreTxt children, which must exist in
 * its view.
 */
using FairyGUI;

namespace Assets.Scripts.Game.Rank
{
    /// <summary>
    /// 排行榜列表项
    /// </summary>
    public class RankItem : GComponent
    {
        public void SetData(int order, string userName, string score)
        {
            GetChild("orderTxt").text = order.ToString();
            GetChild("nameTxt").text = userName;
            GetChild("scoreTxt").text = score;
        }
    }
}
