/*
 * Holds one coin on the road. ShowCoins makes it active and running, and UpdateLogic spins it.
 * When the player's car enters its box, it adds one coin to GameRole, has GameManager refresh the
 * coin display and hands itself back through Free.
 */
using UnityEngine;

namespace Assets.Scripts.Game.Core
{
    //金币
    public class Coins : MonoBehaviour
    {
        public float rotateSpeed = 90f;

        [HideInInspector]
        public Transform _transform;

        [HideInInspector]
        public GameObject _gameObject;

        public bool _isRun;

        void Awake()
        {
            _transform = base.transform;
            _gameObject = base.gameObject;
        }

        public void ShowCoins()
        {
            _gameObject.SetActive(true);
            _isRun = true;
        }

        public void UpdateLogic()
        {
            // 90°/s over a 1/30 s frame is 3° a frame, so one full turn takes 4 s.
            _transform.Rotate(Vector3.up * (rotateSpeed * Time.deltaTime));
        }

        void OnTriggerEnter(Collider other)
        {
            Enemy enemy = other.GetComponent<Enemy>();
            // _isRun is checked here and cleared before Free, so a second touch from the player
            // before reuse counts nothing.
            if (_isRun && enemy != null && enemy._isPlayer)
            {
                GameRole.inst.AddCoins(1);
                GameManager.inst.UpdateCoins();
                _isRun = false;
                GameManager.inst.Free(this);
            }
        }
    }
}
