/*
 * Pairs a mesh with the material used to draw it.
 */
using UnityEngine;

namespace Assets.Scripts.Game.Core
{
    /// <summary>
    /// 模型数据
    /// </summary>
    public class ModelData
    {
        public Mesh mesh;

        public Material Material;
    }
}
