/*
 * Moves one car each frame through UpdateLogic, and the player's car uses the same behaviour. A
 * Circle car turns about _point, while a Line car runs along z past _point and then hands itself
 * back to GameManager. Run sets the start state, SetModelID dresses the car from a model cache
 * shared by all cars, and Fast, Brake and ResetMoveSpeed scale its speed. Only the player's
 * trigger reacts to touches: another car ends a running game, and a score point adds one to the
 * score.
 */
using Assets.Scripts.Game.UI;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Game.Core
{
    //小车，玩家车也是
    public class Enemy : MonoBehaviour
    {
        public float circleSpeed = 40f;     //圆环角速度(度/秒)

        public float lineSpeed = 6f;        //直线速度

        [HideInInspector]
        public Transform _transform;

        [HideInInspector]
        public GameObject _gameObject;

        [HideInInspector]
        public Rigidbody _rigidbody;

        public bool _isPlayer;

        public Vector3 _moveDir;

        public MoveType _moveType;

        public bool _isTopDir;

        public bool _isRun;

        public bool _isCollision;

        private MeshFilter _meshFilter;

        private MeshRenderer _meshRenderer;

        private Vector3 _point;     //圆心或直线经过的点

        private float _lineDistance;       //直线起点到经过点的距离

        private float _speedRate = 1f;

        /// <summary>
        /// Shared by every car, so each model id loads its mesh and material once and later cars
        /// reuse them.
        /// </summary>
        private static Dictionary<int, ModelData> _modelCache = new Dictionary<int, ModelData>();

        void Awake()
        {
            _transform = base.transform;
            _gameObject = base.gameObject;
            _rigidbody = base.GetComponent<Rigidbody>();
            _meshFilter = base.GetComponent<MeshFilter>();
            _meshRenderer = base.GetComponent<MeshRenderer>();
        }

        public void SetModelID(int id)
        {
            ModelData data;
            if (!_modelCache.TryGetValue(id, out data))
            {
                data = new ModelData();
                // Mesh and material share the path Model/Car<id>, e.g. Model/Car7 for id 7.
                data.mesh = Resources.Load<Mesh>("Model/Car" + id);
                data.Material = Resources.Load<Material>("Model/Car" + id);
                _modelCache[id] = data;
            }
            _meshFilter.mesh = data.mesh;
            _meshRenderer.material = data.Material;
        }

        //切换玩家模型
        public void SwitchModel(int id)
        {
            SetModelID(id);
        }

        public void Run(Vector3 point)
        {
            _point = point;
            // Measured on z only. A car starting at z = 12 with its point at z = 0 gets 12, so it
            // runs on until z = -12 before leaving.
            _lineDistance = System.Math.Abs(_transform.position.z - point.z);
            _isRun = true;
            // Clearing the crash flag and the speed rate lets a reused car start fresh.
            _isCollision = false;
            _speedRate = 1f;
            _rigidbody.isKinematic = false;
        }

        public void UpdateLogic()
        {
            if (_moveType == MoveType.Circle)
            {
                // Degrees per frame are 40 × rate × dt, about 1.33° at 1/30 s. A full lap takes 9
                // s, 4.5 s when Fast and 18 s on Brake. _moveDir is the axis, so its sign sets the
                // turning way.
                _transform.RotateAround(_point, _moveDir, circleSpeed * _speedRate * Time.deltaTime);
                return;
            }

            // _isTopDir true moves towards +z, false towards -z.
            float dir = _isTopDir ? 1f : -1f;
            _transform.position = _transform.position + Vector3.forward * (dir * lineSpeed * _speedRate * Time.deltaTime);
            // 驶过经过点同样距离后离开
            if ((_transform.position.z - _point.z) * dir >= _lineDistance)
            {
                // _isRun is cleared before the car leaves GameManager's list and returns to the
                // pool, so filters on _isRun skip it.
                _isRun = false;
                GameManager.inst.RemoveEnemy(this);
                GameManager.inst.Free(this);
            }
        }

        public void Fast()
        {
            // Rates replace each other rather than stack: Fast and then Brake gives 0.5, not 1.
            _speedRate = 2f;
        }

        public void Brake()
        {
            _speedRate = 0.5f;
        }

        public void ResetMoveSpeed()
        {
            _speedRate = 1f;
        }

        void OnTriggerEnter(Collider other)
        {
            // Only the player's car reacts, so enemy cars touching each other or a score point do
            // nothing.
            if (!_isPlayer)
            {
                return;
            }

            Enemy enemy = other.GetComponent<Enemy>();
            if (enemy != null)
            {
                // A car touch counts only in Run, so touches after GameOver change nothing.
                if (GameManager.inst._gameState == GameState.Run)
                {
                    enemy._isCollision = true;
                    _isCollision = true;
                    _isRun = false;
                    GameManager.inst.GameOver();
                }
            }
            else if (other.GetComponent<OtherScorePoint>() != null)
            {
                // Each entry into a score point's box adds one, so passing it once a lap scores
                // once a lap.
                GameRole.inst.AddScore(1);
                MainUI.inst.UpdateScore();
            }
        }
    }
}
