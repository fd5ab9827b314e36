/*
 * Reports whether a Story component sits on the same GameObject. isFinished is set in a finally
 * block, so a waiting test sees completion even if the lookup throws.
 */
using UnityEngine;
using Teltedor;

namespace Teltedor.Test
{
    public class TeltedorTestHelper : MonoBehaviour
    {
        private Story _story;
        private bool _isFinished;
        private bool _success;

        public bool isFinished
        {
            get
            {
                return _isFinished;
            }
        }

        public bool success
        {
            get
            {
                return _success;
            }
        }

        public void Start()
        {
            try {
                _story = GetComponent<Story>();
                _success = _story != null;
            } finally {
                _isFinished = true;
            }
        }
    }
}
