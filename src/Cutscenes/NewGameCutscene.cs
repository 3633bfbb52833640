/*
 * Plays the new-game intro and tutorial with a separate cutscene player, then hands control to the
 * real player. Start calls Run, which hides the game canvas and the real player's parent object,
 * then starts MainCoroutine. That coroutine runs each stage to the end, in order, by yielding
 * nested IEnumerators. Tutorial stages report a phase to HelperController and wait until
 * OnHelperStageComplete clears _waitForTutorComplete, then set it back for the next stage.
 * Complete moves the real player to the cutscene player's pose, spawns the chest and raises
 * OnComplete.
 */
using System.Collections;
using CnControls;
using HelperSystem;
using GALMEZA.Patterns;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Cutscenes
{
    public class NewGameCutscene : AbstractCutscene
    {
        bool _cachedHelperState;
        [SerializeField]
        Player_Scr _cutscenePlayer;
        [SerializeField]
        Transform _chestPlayerPos;
        [SerializeField]
        GameObject _fakeChestWithLoot;

        [SerializeField]
        GameObject _fakeCanvas;
        [SerializeField]
        GameObject _chestTrash;
        [SerializeField]
        GameObject _caneChestSpawnSpot;

        GameObject _gamePlayer;
        [SerializeField]
        float _distanceToChest = 2.5f;

        float _moveTimer;
        IEnumerator _mainIE;

        /// <summary>
        /// Gate for the tutorial stages: any helper completion clears it, and each stage sets it
        /// back to true after its wait.
        /// </summary>
        bool _waitForTutorComplete = true;

        public Vector3 GetPlayerPosition()
        {
            return _cutscenePlayer.anim.transform.position;
        }

        void Start()
        {
            Run();
        }

        void OnEnable()
        {
            // Subscribed only while enabled; the HelperController instance must exist at both
            // enable and disable time.
            SingletonMonoBehaviour<HelperController>.Instance.OnCompleteAction += OnHelperStageComplete;
        }

        void OnDisable()
        {
            SingletonMonoBehaviour<HelperController>.Instance.OnCompleteAction -= OnHelperStageComplete;
        }

        void OnHelperStageComplete(HelperMessageType messageType)
        {
            _waitForTutorComplete = false;

            // Phase 4 is reported by Complete; its completion also hides _chestTrash.
            if (messageType == HelperMessageType.TutorialPhase4)
            {
                _chestTrash.SetActive(false);
            }
        }

        public override void Pause()
        {
        }

        public override void Resume()
        {
        }

        public override void Run()
        {
            CheckHelper();

            InterfaceController.Instance.gameCanvas.SetActive(false);
            // Discards any helper completion received before Run.
            _waitForTutorComplete = true;

            // The real player is hidden through the parent of PlayerStats' object, and Complete
            // re-enables the same object.
            _gamePlayer = PlayerStats.instance.transform.parent.gameObject;
            _gamePlayer.SetActive(false);

            _mainIE = MainCoroutine();
            StartCoroutine(_mainIE);
        }

        public override void Run(object data)
        {
        }

        public override void Stop(bool callComplete)
        {
        }

        /// <summary>
        /// Stages run strictly in sequence. StandUp starts the chest animation without waiting for
        /// it, so the 3-second wait runs alongside it before Complete.
        /// </summary>
        IEnumerator MainCoroutine()
        {
            DevToDev.Analytics.Tutorial(DevToDev.TutorialState.Start);

            SetFakeCanvasState(true);
            yield return PlayerComesFromWater();
            yield return MovementTutorial();
            yield return MoveToChest();
            yield return PutHandOnChest();
            yield return OpenTutorial();
            yield return StandUp();

            yield return new WaitForSeconds(3f);

            Complete();
        }

        IEnumerator CorrectPlayerPos()
        {
            // A lerp factor of deltaTime * 10 closes about a sixth of the gap per frame at 60 fps;
            // the loop stops within 0.1 units.
            while ((_cutscenePlayer.transform.position - _chestPlayerPos.position).magnitude > 0.1f)
            {
                _cutscenePlayer.transform.position =
                    Vector3.Lerp(_cutscenePlayer.transform.position, _chestPlayerPos.position, Time.deltaTime * 10f);

                yield return null;
            }
        }


        #region Tutorial

        /// <summary>
        /// Polled every frame by WaitUntil, so it also drives the cutscene player: only forward
        /// input passes the 0–1 clamp, and the body is turned toward boxTrans.
        /// </summary>
        bool IsMovementTutorComplete()
        {
            float vert = CnInputManager.GetAxis("Vertical");
            _cutscenePlayer.Move(Mathf.Clamp(vert, 0f, 1f));

            Vector3 lookDir = _cutscenePlayer.boxTrans.position - _cutscenePlayer.transform.position;
            Quaternion lookRot = Quaternion.LookRotation(lookDir, Vector3.up);
            // Zeroing x and z of the quaternion keeps only the turn around the vertical axis.
            lookRot.x = 0.0f;
            lookRot.z = 0.0f;
            _cutscenePlayer.transform.rotation = lookRot;

            return !_waitForTutorComplete;
        }

        bool IsLookTutorComplete()
        {
            return !_waitForTutorComplete;
        }

        bool IsPickupTutorialComplete()
        {
            return !_waitForTutorComplete;
        }

        #endregion

        void SetFakeCanvasState(bool isActive)
        {
            _fakeCanvas.SetActive(isActive);
        }

        #region Game stages

        IEnumerator PlayerComesFromWater()
        {
            // Walks forward for 5 seconds and plays Up twice, switching to first-person in
            // between. It then slows to a stop over 2 seconds before showing the game canvas.
            _cutscenePlayer.Move(1f);
            yield return new WaitForSeconds(5f);
            _cutscenePlayer.SetTrigger(Player_Scr.AnimatorStateType.Up);
            yield return new WaitForSeconds(3f);
            _cutscenePlayer.SetCameraPoint(Player_Scr.CameraPointType.FPS);
            _cutscenePlayer.SetTrigger(Player_Scr.AnimatorStateType.Up);
            yield return LerpMovement(2f, 0f);
            _cutscenePlayer.SetCameraSpeed(10f);

            InterfaceController.Instance.gameCanvas.SetActive(true);
        }

        IEnumerator MovementTutorial()
        {
            SingletonMonoBehaviour<HelperSystem.HelperController>.Instance.EventListener
                .ReportEvent(HelperSystem.HelperEventType.TutorialPhase1);
            DevToDev.Analytics.Tutorial(1);
            // Waits for a helper completion; the flag is reset afterwards for the next stage.
            yield return new WaitUntil(() => IsMovementTutorComplete());
            _waitForTutorComplete = true;
        }

        IEnumerator MoveToChest()
        {
            InterfaceController.Instance.gameCanvas.SetActive(false);
            _cutscenePlayer.SetCameraSpeed(4f);
            _cutscenePlayer.SetCameraPoint(Player_Scr.CameraPointType.TwoLegs);
            yield return LerpMovement(0.5f, 1f);

            // Walks until GetDistanceToChest is within _distanceToChest, then slows, stands up and
            // is pulled to _chestPlayerPos by CorrectPlayerPos.
            while (_cutscenePlayer.GetDistanceToChest() > _distanceToChest)
            {
                _cutscenePlayer.Move(1f);
                yield return null;
            }
            yield return LerpMovement(0.5f, 0f);
            _cutscenePlayer.SetTrigger(Player_Scr.AnimatorStateType.Up);
            yield return new WaitForSeconds(1f);
            yield return CorrectPlayerPos();
            yield return new WaitForSeconds(0.5f);
            _cutscenePlayer.SetCameraPoint(Player_Scr.CameraPointType.FPS);
            _cutscenePlayer.SetCameraSpeed(5f);

            InterfaceController.Instance.gameCanvas.SetActive(true);

            // Player controls are on only for the look stage and are turned off once it completes.
            _cutscenePlayer.SetControls(true);

            SingletonMonoBehaviour<HelperSystem.HelperController>.Instance.EventListener
                .ReportEvent(HelperSystem.HelperEventType.TutorialPhase2);
            DevToDev.Analytics.Tutorial(2);
            _cutscenePlayer.cameraTrans.GetComponent<Camera>().fieldOfView = 90f;
            yield return new WaitUntil(() => IsLookTutorComplete());
            _waitForTutorComplete = true;
            _cutscenePlayer.SetControls(false);
        }

        IEnumerator PutHandOnChest()
        {
            _cutscenePlayer.SetRHIKState(true);
            yield return new WaitForSeconds(1f);
        }

        IEnumerator OpenTutorial()
        {
            InterfaceController.Instance._playerControls.use.SetActive(true);

            SingletonMonoBehaviour<HelperSystem.HelperController>.Instance.EventListener.
                ReportEvent(HelperSystem.HelperEventType.TutorialPhase3);
            DevToDev.Analytics.Tutorial(3);
            // One-shot handler: UserControl_onUse unsubscribes itself, so the chest is used once.
            UserControl.onUse += UserControl_onUse;
            yield return new WaitUntil(() => IsPickupTutorialComplete());
            _waitForTutorComplete = true;
        }

        IEnumerator StandUp()
        {
            // OpenChestFull runs as its own coroutine, so StandUp returns after one frame without
            // waiting for it.
            StartCoroutine(_cutscenePlayer.OpenChestFull());
            _cutscenePlayer.SetTrigger(Player_Scr.AnimatorStateType.Up);
            yield return null;
        }

        void UserControl_onUse()
        {
            UserControl.onUse -= UserControl_onUse;

            // The fake chest is used only if it carries an IInteractable; the use button is hidden
            // either way.
            GameItems.IInteractable i = _fakeChestWithLoot.GetComponent<GameItems.IInteractable>();

            if (i != null)
            {
                i.Use();
            }

            InterfaceController.Instance._playerControls.use.SetActive(false);
        }

        #endregion

        #region Lerp

        /// <summary>
        /// For time seconds, each frame reads the animator's Vert value and passes Move a value a
        /// deltaTime fraction closer to targetValue. At 60 fps, going from 1 toward 0, the first
        /// value is about 0.983.
        /// </summary>
        IEnumerator LerpMovement(float time, float targetValue)
        {
            // Shared start time, reset on each call; the stages call LerpMovement one after
            // another, never at the same time.
            _moveTimer = Time.time;
            while (Time.time - _moveTimer < time)
            {
                float midValue = Mathf.Lerp(_cutscenePlayer.anim.GetFloat("Vert"), targetValue, Time.deltaTime);
                _cutscenePlayer.Move(midValue);
                yield return null;
            }
        }

        #endregion

        protected override void Complete()
        {
            //place and transform player
            Transform p = PlayerStats.instance.transform;
            // Copies the cutscene player's pose to the real player before the real player is
            // reactivated.
            p.position = _cutscenePlayer.transform.position;
            p.rotation = _cutscenePlayer.transform.rotation;
            // fix camera rotation
            Singleton<PlayerAnimator>.Instance.camTP.newRot.x = 53.70644f;
            Singleton<PlayerAnimator>.Instance.camTP.camTrans.eulerAngles = new Vector3
                (Singleton<PlayerAnimator>.Instance.camTP.camTrans.eulerAngles.x, p.localEulerAngles.y, Singleton<PlayerAnimator>.Instance.camTP.camTrans.eulerAngles.z);
            _cutscenePlayer.gameObject.SetActive(false);
            _gamePlayer.SetActive(true);
            SetFakeCanvasState(false);

            // Spawns pooled item 200 at _caneChestSpawnSpot, places it and adds it to
            // SaveController's objects list.
            GameObject chest = SmartPool.Instance.Spawn(200, _caneChestSpawnSpot.transform.position,
                _caneChestSpawnSpot.transform.rotation);
            chest.GetComponent<GameItems.PlaceItem>().Place(false);
            SaveController.instance.objects.Add(chest);

            // Destroys the whole hierarchy that _chestTrash belongs to, starting from its root.
            Destroy(_chestTrash.transform.root.gameObject);
            SingletonMonoBehaviour<HelperController>.Instance.EventListener
                .ReportEvent(HelperEventType.TutorialPhase4);

            DevToDev.Analytics.Tutorial(DevToDev.TutorialState.Finish);
            // Raises OnComplete only after all handover steps above are done.
            base.Complete();
        }

        #region Specific

        void CheckHelper()
        {
            SingletonMonoBehaviour<HelperController>.Instance.CleanTutorial();
        }

        #endregion
    }
}
