/*
 * Button handler in the "Wipe Reward" scene: it claims the compensation through the
 * CompensationController singleton and then unloads that additive scene. It does nothing if no
 * controller instance exists.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Compensation
{
    public class CompensationUIController : MonoBehaviour
    {
        public void Btn_RecieveCompensation()
        {
            if (CompensationController.Instance == null)
                return;
            
            CompensationController.Instance.RecieveCompensation();

            SceneManager.UnloadScene("Wipe Reward");
        }
    }
}
