/*
 * Counts frames over half-second windows of real time and turns each count into frames per second.
 * It writes the result into the linked texts, and Awake sets the target frame rate to 60.
 */
using GALMEZA.Patterns;
using UnityEngine;

namespace GALMEZA.GameManagement
{
	public class FPSManager:SingletonMonoBehaviour<FPSManager>
	{
		int m_FpsAccumulator;

		const float fpsMeasurePeriod = 0.5f;
		float m_FpsNextPeriod;

		public int m_CurrentFps{get;private set;}

		const string display = "{0} FPS";

		[SerializeField]
		private UnityEngine.UI.Text[] toUpdate;

		public override void Awake ()
		{
			base.Awake ();
			// Non-zero value available before the first window completes.
			m_CurrentFps = 1;
			SetTargetFrameRate (60);
		}
		private void Start(){
			m_FpsNextPeriod = Time.realtimeSinceStartup + fpsMeasurePeriod;
		}

		public void SetTargetFrameRate(int value){
			Application.targetFrameRate = value;
		}

		private void Update()
		{
			m_FpsAccumulator++;
			if (Time.realtimeSinceStartup > m_FpsNextPeriod)
			{
				// For example, 28 frames in 0.5 seconds gives 56.
				m_CurrentFps = (int)(m_FpsAccumulator/fpsMeasurePeriod);
				m_FpsAccumulator = 0;
				// Advancing the old deadline rather than restarting from now keeps windows from
				// drifting.
				m_FpsNextPeriod += fpsMeasurePeriod;

				if (toUpdate != null)
				{
					foreach (var text in toUpdate)
						text.text = string.Format (display, m_CurrentFps);
				}
			}
		}
	}
}
