using UnityEngine;

namespace EvmeLor.UI
{
    /// <summary>
    /// Grows a cell of the costume picker's scroll content in, or shrinks it out.
    /// </summary>
    public class ScrollViewContentScaler : MonoBehaviour
    {
        public void ScaleIn()
        {
            GetComponent<Animator>().Play("ScaleIn", 0, 0f);
        }

        public void ScaleOut()
        {
            GetComponent<Animator>().Play("ScaleOut", 0, 0f);
        }
    }
}
