/*
 * Marks an object as ground; it holds no fields or behavior.
 */
using UnityEngine;

namespace Assets.Scripts.Game.Core
{
    public class Ground : MonoBehaviour
    {

    }
}
