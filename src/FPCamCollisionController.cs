/*
 * Sets PlayerAnimator.Instance.Unbend to true when this trigger meets a solid collider outside the
 * player's hierarchy, and back to false when such a collider leaves.
 */
using UnityEngine;

	public class FPCamCollisionController:MonoBehaviour {

		 void OnTriggerEnter(Collider other){

			if (other.isTrigger)
				return;

			if (other.GetComponent<PlayerAnimator> ())
				return;
			if (other.GetComponentInParent<PlayerAnimator>())
				return;

			PlayerAnimator.Instance.Unbend = true;


		}
		void OnTriggerExit(Collider other){
		
			if (other.isTrigger)
				return;
			
			if (other.GetComponent<PlayerAnimator> ())
				return;
			if (other.GetComponentInParent<PlayerAnimator>())
				return;
			
			PlayerAnimator.Instance.Unbend = false;
		
		
		}

	}
