/*
 * Caches its object's BoxCollider in Awake, so other code can read it through a public field.
 */
using UnityEngine;

namespace Assets.Scripts.Game.Core
{
    //分数得分点
    public class OtherScorePoint : MonoBehaviour
    {
        public BoxCollider _boxCollider;

        void Awake()
        {
            _boxCollider = base.GetComponent<BoxCollider>();
        }
    }
}
