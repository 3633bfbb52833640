/*
 * Drives a Unity-animated creature from keyboard and mouse input. Update turns the Animator's
 * base-layer normalized time into a frame index from 0 to 15. FixedUpdate feeds key presses into
 * Animator parameters, picks a movement branch from the current clip name, moves the transform
 * with Translate, and plays sounds keyed to that frame index through PlaySound. LateUpdate then
 * bends spine, neck and tail bones on top of the animated pose and holds the Rigidbody still. It
 * also snaps the body to ground found by a raycast and reapplies skins, LOD, scale and mass every
 * frame. The shared fields spineYaw, spinePitch, ang and velZ carry values from one step into the
 * next.
 */
using UnityEngine;

public class rex_cs : MonoBehaviour {
	private Transform Spine0;
	private Transform Spine1;
	private Transform Spine2;
	private Transform Neck0;
	private Transform Neck1;
	private Transform Neck2;
	private Transform Head;
	private Transform Tail1;
	private Transform Tail2;
	private Transform Tail3;
	private Transform Tail4;
	private Transform Tail5;
	private Transform Tail6;
	/// <summary>
	/// spineYaw and spinePitch build up from mouse movement and ease back to zero; they are clamped
	/// in LateUpdate to ±25 and ±12 degrees.
	/// </summary>
	private float spineYaw;
	private float spinePitch;
	private float spineRoll;
	/// <summary>
	/// Turn-driven lean for the spine and tail; it eases toward eight times ang.
	/// </summary>
	private float balance;
	/// <summary>
	/// Yaw added per fixed step while moving; it eases toward ±2 for A/D and back to 0 otherwise.
	/// </summary>
	private float ang;
	/// <summary>
	/// Signed speed along the local forward axis (sideways while strafing), scaled by scale and
	/// anim.speed before each Translate.
	/// </summary>
	private float velZ;
	/// <summary>
	/// Set while inside a trigger named "Water"; steps and falls then use the splash clip.
	/// </summary>
	private bool onwater;
	/// <summary>
	/// Set once the "Die" sound has played, so the death sounds fire only once until a Rise clip
	/// clears it.
	/// </summary>
	private bool isdead;
	public AudioClip Bigstep;
	public AudioClip Largesplash;
	public AudioClip Largestep;
	public AudioClip Idlecarn;
	public AudioClip Bite;
	public AudioClip Swallow;
	public AudioClip Sniff1;
	public AudioClip Rex1;
	public AudioClip Rex2;
	public AudioClip Rex3;
	public AudioClip Rex4;
	public AudioClip Rex5;
	public Texture[] skin;
	public Texture[] eyes;
	
	private Animator anim;
	private AudioSource source;
	private SkinnedMeshRenderer[] rend;
	private LODGroup lods;
	private Rigidbody rg;

	[Header ("---------------------------------------")]
	public float Health = 100;
	public float scale = 0.25f;

	public skinselect BodySkin;
	public eyesselect EyesSkin;
	public lodselect LodLevel = lodselect.Auto;

	[HideInInspector]
	public string infos;
	public bool AI;
	
	void Awake () {
		// Bone paths must match the model hierarchy exactly; if one is not found, Find returns
		// null and LateUpdate will fail on that bone.
		Tail1 = transform.Find("Rex/root/tail0/tail1");
		Tail2 = transform.Find("Rex/root/tail0/tail1/tail2");
		Tail3 = transform.Find("Rex/root/tail0/tail1/tail2/tail3");
		Tail4 = transform.Find("Rex/root/tail0/tail1/tail2/tail3/tail4");
		Tail5 = transform.Find("Rex/root/tail0/tail1/tail2/tail3/tail4/tail5");
		Tail6 = transform.Find("Rex/root/tail0/tail1/tail2/tail3/tail4/tail5/tail6");
		Spine0 = transform.Find("Rex/root/spine0");
		Spine1 = transform.Find("Rex/root/spine0/spine1");
		Spine2 = transform.Find("Rex/root/spine0/spine1/spine2");
		Neck0 = transform.Find("Rex/root/spine0/spine1/spine2/spine3/neck0");
		Neck1 = transform.Find("Rex/root/spine0/spine1/spine2/spine3/neck0/neck1");
		Neck2 = transform.Find("Rex/root/spine0/spine1/spine2/spine3/neck0/neck1/neck2");
		Head = transform.Find("Rex/root/spine0/spine1/spine2/spine3/neck0/neck1/neck2/head");
		source = GetComponent<AudioSource>();
		anim = GetComponent<Animator>();
		lods = GetComponent<LODGroup>();
		rend = GetComponentsInChildren<SkinnedMeshRenderer>();
		rg = GetComponent<Rigidbody>();
		// Slot 0 of each renderer takes the body texture and slot 1 takes the eye texture. The
		// enum values act as indices, so each one must be in range for the skin and eyes arrays.
		foreach (SkinnedMeshRenderer r in rend) {
			r.materials[0].mainTexture = skin[BodySkin.GetHashCode()];
			r.materials[1].mainTexture = eyes[EyesSkin.GetHashCode()];
		}
		transform.localScale = new Vector3 (scale,scale,scale);
	}
	
	void OnTriggerStay (Collider coll){
		// Matching is by exact object name. Slowing the Animator to 0.75 also slows movement,
		// because every Translate is multiplied by anim.speed.
		if(coll.transform.name == "Water") {
			anim.speed = .75f; 
			onwater = true;
		}
	}
	
	void OnTriggerExit (Collider coll) {
		if(coll.transform.name == "Water") {
			anim.speed = 1f;
			onwater = false;
		}
	}
	
	/// <summary>
	/// currframe is the current clip position in fifteenths. lastframe is the last index at which a
	/// sound played, so a sound fires once per index and not on every fixed step.
	/// </summary>
	private float currframe;
	private float lastframe;
	void Update() {
		// During a transition, or once the index reaches 15, the counter resets to 0 and lastframe
		// to -1 so sounds can fire again on the next loop.
		if(anim.GetAnimatorTransitionInfo(0).normalizedTime != 0 || currframe == 15) {
			currframe = 0;
			lastframe = -1;
		} else {
			// Only the fractional part of the looping time is used. For example, normalizedTime
			// 2.4 gives 0.4 × 15 = 6, which is frame 6.
			currframe = Mathf.Round(anim.GetCurrentAnimatorStateInfo(0).normalizedTime%1 * 15);
		}
	}

	private void PlaySound(string name, int time) {
		// A sound plays only when the requested frame equals the current one and that frame has
		// not already produced a sound. Several calls with different frame numbers in one step
		// each match only at their own frame.
		if(time == currframe && currframe != lastframe) {
			switch(name)
			{
			case "Step":
				source.pitch = Random.Range(1f,1.25f);
				// On land a footstep plays; in water a splash plays instead.
				source.PlayOneShot(!onwater ? Bigstep : Largesplash, Random.Range(0.5f,0.75f));
				lastframe = currframe;
				break;
			case "Bite":
				source.pitch = Random.Range(0.75f,1f);
				source.PlayOneShot(Bite, 0.5f);
				lastframe = currframe;
				break;
			case "Eat":
				source.pitch = Random.Range(1f,1.25f);
				source.PlayOneShot(Swallow, 0.1f);
				lastframe = currframe;
				break;
			case "Die":
				source.pitch = Random.Range(1f,1.25f);
				source.PlayOneShot(!onwater ? Largestep : Largesplash, 1);
				lastframe = currframe;
				// Marks death so FixedUpdate's Die1/Die2 branch stops repeating the death sounds.
				isdead = true;
				break;
			case "Sniff":
				source.pitch = Random.Range(1f,1.25f);
				source.PlayOneShot(Sniff1, 0.5f);
				lastframe = currframe;
				break;
			case "Sleep":
				source.pitch = Random.Range(1f,1.25f);
				source.PlayOneShot(Idlecarn, 0.25f);
				lastframe = currframe;
				break;
			case "Atk":
				// Random.Range with int bounds excludes the upper bound, so r2 is 0 or 1 and each
				// roar has an even chance.
				int r2 = Random.Range(0,2);
				source.pitch = Random.Range(1f,1.25f);
				if(r2 == 0) {
					source.PlayOneShot(Rex3, 1f);
				} else {				
					source.PlayOneShot(Rex4, 1f);
				}
				lastframe = currframe;
				break;
			case "Growl":
				// r1 is 0, 1 or 2, picking one of three growls.
				int r1 = Random.Range(0,3);
				source.pitch = Random.Range(1f,1.25f);
				if(r1 == 0) {
					source.PlayOneShot(Rex1, 1f);
				} else if(r1 == 1) {
					source.PlayOneShot(Rex2, 1f);
				} else {			
					source.PlayOneShot(Rex5, 1f);
				}
				lastframe = currframe;
				break;
			}
		}
	}
	
	void FixedUpdate() {
	
		// When AI is true, none of the input below is read. The animation-driven movement after
		// this block still runs from whatever state the Animator is in.
		if(AI) {
		} else {
			//------------------------------------------------
			//Movement steering
			//------------------------------------------------
			if(Input.GetKey(KeyCode.Space)) {
				// Keys are checked in priority order, so Space overrides Shift+W, which overrides
				// W, and so on; the Animator decides what each State value does.
				anim.SetInteger("State", 2);
			} else if(Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.W)) {
				anim.SetInteger("State", 3);
			} else if(Input.GetKey(KeyCode.W)) {
				anim.SetInteger("State", 1);
			} else if(Input.GetKey(KeyCode.S)) {
				anim.SetInteger("State", -2);
			} else if(Input.GetKey(KeyCode.A)) {
				anim.SetInteger("State", 10);
			} else if(Input.GetKey(KeyCode.D)) {
				anim.SetInteger("State", -10);
			} else {
				anim.SetInteger("State", 0);
			}
			//------------------------------------------------
			//Attack action
			//------------------------------------------------
			if(Input.GetKey(KeyCode.Mouse0)) {
				anim.SetBool("Attack", true);
			} else {
				anim.SetBool("Attack", false);
			}
			//------------------------------------------------
			//Steering angle left/right
			//------------------------------------------------
			if(Input.GetKey(KeyCode.A) && velZ != 0) {
				ang = Mathf.Lerp(ang,-2,0.05f);
			} else if(Input.GetKey(KeyCode.D) && velZ != 0) {
				ang = Mathf.Lerp(ang, 2,0.05f);
			} else {
				ang = Mathf.Lerp(ang, 0,0.05f);
			}
			//------------------------------------------------
			if(Input.GetKey(KeyCode.Alpha1) || Input.GetKey(KeyCode.E)) { // idle 1
				anim.SetInteger("Idle", 1);
			} else if(Input.GetKey(KeyCode.Alpha2)) { // idle 2
				anim.SetInteger("Idle", 2);
			} else if(Input.GetKey(KeyCode.Alpha3)) { // idle 3
				anim.SetInteger("Idle", 3);
			} else if(Input.GetKey(KeyCode.Alpha4)) { // idle 4
				anim.SetInteger("Idle", 4);
			} else if(Input.GetKey(KeyCode.Alpha5)) { // idle 5
				anim.SetInteger("Idle", 5);
			} else if(Input.GetKey(KeyCode.Alpha6)) { // idle 6
				anim.SetInteger("Idle", 6);
			} else if(Input.GetKey(KeyCode.Alpha7)) { // idle 7
				anim.SetInteger("Idle", 7);
			} else if(Input.GetKey(KeyCode.Alpha8)) { // idle -1
				anim.SetInteger("Idle", -1);
			} else {
				anim.SetInteger("Idle", 0);
			}
			//------------------------------------------------
			if(Input.GetKey(KeyCode.Mouse1)) {
				// Mouse look is blocked while eating, dying, sleeping or in Stand2B/Stand2D; there
				// the offsets ease back toward zero as if the button were released.
				if(!anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|EatA") 
				&& !anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|EatB")
				&& !anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|EatC")
				&& !anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Die1")
				&& !anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Die2")
				&& !anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|SleepLoop")
				&& !anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Stand2B")
				&& !anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Stand2D")) {
					// Mouse deltas accumulate without limit here; LateUpdate clamps them before
					// use.
					spineYaw += Input.GetAxis("Mouse X") * 1;
					spinePitch += Input.GetAxis("Mouse Y") * 1;
				} else {
					spineYaw = Mathf.Lerp(spineYaw,0,0.05f);
					spinePitch = Mathf.Lerp(spinePitch,0,0.05f);
				}
			} else {
				spineYaw = Mathf.Lerp(spineYaw,0,0.05f);
				spinePitch = Mathf.Lerp(spinePitch,0,0.05f);
			}
		}
		//------------------------------------------------
		//Animation State
		//------------------------------------------------
		if(anim.GetNextAnimatorStateInfo(0).IsName("Rex|Stand1A") 
		|| anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Stand1A") 
		|| anim.GetNextAnimatorStateInfo(0).IsName("Rex|Stand2A") 
		|| anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Stand2A")
		|| (anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|WalkToStand2") && anim.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.6)
		|| (anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|RunToStand1") && anim.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.6)
		|| (anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Step1+") && anim.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.6)
		|| (anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Step2+") && anim.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.6)
		|| (anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Step2ToStand1C") && anim.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.6)
		|| (anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Step2ToEatA") && anim.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.6)
		|| (anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Step2ToEatC") && anim.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.6)
		|| (anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Step1Attack") && anim.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.6)
		|| (anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Step2Attack") && anim.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.6)) {
			velZ = Mathf.Lerp(velZ,0,0.5f);
			transform.Translate(0,0,velZ*scale*anim.speed);
			// Attack steps play their footstep at frame 9 of 15.
			if(anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Step1Attack") || anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Step2Attack")) {
				PlaySound("Step", 9);
			}
		} else if(anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Walk") 
		|| anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|WalkGrowl") 
		|| anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Stand1ToWalk") 
		|| anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Stand2ToWalk")
		|| (anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|WalkToStand2") && anim.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.6)
		|| (anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|RunToStand1") && anim.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.6)
		|| (anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Step1+") && anim.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.6)
		|| (anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Step2+") && anim.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.6)
		|| (anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Step2ToStand1C") && anim.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.6)
		|| (anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Step2ToEatA") && anim.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.6)
		|| (anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Step2ToEatC") && anim.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.6)) {
			velZ = Mathf.Lerp(velZ,0.35f,0.1f);
			transform.rotation *= Quaternion.Euler (0,ang,0);
			transform.Translate(0,0,velZ*scale*anim.speed);
			if(anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|WalkGrowl")) {
				PlaySound("Growl", 1);
				PlaySound("Step", 6);
				PlaySound("Step", 13);
			} else if(anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Walk")) {
				PlaySound("Step", 6);
				PlaySound("Step", 13);
			} else if(anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Stand2ToWalk")) {
				PlaySound("Step", 13);
			} else {
				PlaySound("Step", 8);
				PlaySound("Step", 13);
			}
		} else if(anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Step1-") && anim.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.4
		|| anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Step2-") && anim.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.4
		|| anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Step1ToStand2B") && anim.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.4
		|| anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Step1ToStand2D") && anim.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.4
		|| anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Step1ToSleep") && anim.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.4){
			velZ = Mathf.Lerp(velZ,-0.3f,0.1f);
			transform.rotation *= Quaternion.Euler (0,-ang,0);
			transform.Translate(0,0,velZ*scale*anim.speed);
			PlaySound("Step", 12);
		} else if(anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Run") 
		|| anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|RunGrowl") 
		|| anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|RunAttackA") 
		|| anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|RunAttackB") 
		|| anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|WalkAttackA") 
		|| anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|WalkAttackB") 
		|| anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Stand1ToRun") 
		|| anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Stand2ToRun") 
		|| (anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Step1Attack") && anim.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.6) 
		|| (anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Step2Attack") && anim.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.6)) {
			velZ = Mathf.Lerp(velZ,0.6f,0.1f);
			transform.rotation *= Quaternion.Euler (0,ang,0);
			transform.Translate(0,0,velZ*scale*anim.speed);
			if(anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|RunGrowl")) {
				PlaySound("Growl", 1);
				PlaySound("Step", 6);
				PlaySound("Step", 13);
			} else if(anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Run")) {
				PlaySound("Step", 6);
				PlaySound("Step", 13);
			} else if(anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Stand1ToRun") || anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Stand2ToRun")) {
				PlaySound("Step", 8);
			} else if(anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Step1Attack") || anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Step2Attack")) {
				PlaySound("Atk", 2);
				PlaySound("Bite", 5);
			} else {
				PlaySound("Atk", 2);
				PlaySound("Step", 6);
				PlaySound("Bite", 10);
				PlaySound("Step", 13);
			}
		} else if(anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Strafe1+") 
		|| anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Strafe2-")) {
			velZ = Mathf.Lerp(velZ,0.01f,0.1f);
			transform.rotation *= Quaternion.Euler (0,ang,0);
			transform.Translate(-velZ*scale*anim.speed,0,0);
			PlaySound("Step", 6);
			PlaySound("Step", 13);
		} else if(anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Strafe1-") 
		|| anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Strafe2+")) {
			velZ = Mathf.Lerp(velZ,0.01f,0.1f);
			transform.rotation *= Quaternion.Euler (0,ang,0);
			transform.Translate(velZ*scale*anim.speed,0,0);
			PlaySound("Step", 6);
			PlaySound("Step", 13);
		} else {
			velZ = Mathf.Lerp(velZ,0,0.1f);
			transform.Translate(0,0,velZ*scale*anim.speed);
			if(anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|EatA")) {
				PlaySound("Eat", 4);
			} else if(anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|SleepLoop")) {
				PlaySound("Sleep", 2);
			} else if(anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Stand1B")) {
				PlaySound("Growl", 1);
			} else if(anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Stand1C")) {
				PlaySound("Sniff", 4);
				PlaySound("Sniff", 7);
				PlaySound("Sniff", 10);
			} else if(anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Stand2B")) {
				PlaySound("Bite", 4);
				PlaySound("Bite", 6);
				PlaySound("Bite", 8);
			} else if(anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Stand2C")) {
				PlaySound("Growl", 1);
			} else if(anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Stand2D")) {
				PlaySound("Sniff", 1);
			} else if(anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Stand1Attack")) {
				PlaySound("Step", 6);
				PlaySound("Bite", 7);
				PlaySound("Step", 13);
			} else if(anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Stand2Attack")) {
				PlaySound("Step", 6);
				PlaySound("Bite", 7);
				PlaySound("Step", 13);
			} else if(anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Rise1")) {
				PlaySound("Growl", 3);
				// Rising clears isdead so a later Die1/Die2 plays its sounds again.
				isdead = false;
			} else if(anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Rise2")) {
				PlaySound("Growl", 3);
				isdead = false;
			} else if(anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Die1") && !isdead) {
				PlaySound("Atk", 1);
				PlaySound("Die", 12);
			} else if(anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Die2") && !isdead) {
				PlaySound("Atk", 1);
				PlaySound("Die", 10);
			}
			
		}
	}
	
	/// <summary>
	/// LateUpdate runs after the Animator writes the pose, so these rotations are added on top of
	/// each frame's animation and do not build up from frame to frame.
	/// </summary>
	void LateUpdate() {
		//------------------------------------------------
		//Tail and body placements
		//------------------------------------------------
		spineRoll = spineYaw*spinePitch/24;
		// With ang at its limit of 2, balance approaches 16 degrees. It is applied to each of the
		// six tail bones, so the bends add up along the tail.
		balance = Mathf.Lerp(balance,ang*8,0.05f);
		spineYaw = Mathf.Clamp(spineYaw,-25,25);
		spinePitch = Mathf.Clamp(spinePitch,-12,12);
		Spine0.transform.rotation *= Quaternion.Euler (-spinePitch,0,0);
		Spine1.transform.rotation *= Quaternion.Euler (-spinePitch,0,-spineYaw-balance);
		Spine2.transform.rotation *= Quaternion.Euler (-spinePitch,0,-spineYaw-balance);
		Neck0.transform.rotation *= Quaternion.Euler (-spinePitch,spineRoll,-spineYaw-balance);
		Neck1.transform.rotation *= Quaternion.Euler (-spinePitch,spineRoll,-spineYaw-balance);
		Neck2.transform.rotation *= Quaternion.Euler (-spinePitch,spineRoll,-spineYaw-balance);
		Head.transform.rotation *= Quaternion.Euler (-spinePitch,spineRoll,-spineYaw-balance);
		Tail1.transform.rotation *= Quaternion.Euler (0,0,balance);
		Tail2.transform.rotation *= Quaternion.Euler (0,0,balance);
		Tail3.transform.rotation *= Quaternion.Euler (0,0,balance);
		Tail4.transform.rotation *= Quaternion.Euler (0,0,balance);
		Tail5.transform.rotation *= Quaternion.Euler (0,0,balance);
		Tail6.transform.rotation *= Quaternion.Euler (0,0,balance);

		//------------------------------------------------
		//Kinematic rigibody setup
		//------------------------------------------------
		if(anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Die1")
		|| anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Die2")
		|| anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Rise1")
		|| anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Rise2")
		|| anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|Stand2ToSleep")
		|| anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|SleepToStand2")
		|| anim.GetCurrentAnimatorStateInfo(0).IsName("Rex|SleepLoop")) {
			rg.isKinematic = true;
		} else {
			rg.isKinematic = false;
		}
		// Velocity is zeroed every frame and rotation is frozen, so all movement comes from the
		// Translate calls and the ground snap below.
		rg.velocity = Vector3.zero;
		rg.freezeRotation = true;
		rg.velocity = Vector3.zero;

		//------------------------------------------------
		//Gravity application
		//------------------------------------------------
		RaycastHit hit;
		// Only colliders on layer 8 count as ground for the downward ray.
		int layerMask = 1 << 8;
	 	// The ray starts one unit above the pivot along the body's up axis, so ground slightly
	 	// above the feet is still found.
	 	if (Physics.Raycast(transform.position+transform.up, -transform.up, out hit, Mathf.Infinity, layerMask)) {
			// A Lerp factor of 1 returns hit.point.y, so the height snaps straight onto the
			// ground.
			transform.position = new Vector3 (transform.position.x, Mathf.Lerp(transform.position.y,hit.point.y,1), transform.position.z);
			// Forward is rebuilt as right × normal so the body lies on the surface; only 2.5% of
			// the gap is closed each frame, which smooths the tilt.
			transform.rotation = Quaternion.Lerp(transform.rotation,Quaternion.LookRotation(Vector3.Cross(transform.right,hit.normal),hit.normal),0.025f);
			float steep = 0;
			float roleangle = 0;
			// On a tilt over 25 degrees in pitch or roll, the body slides and turns.
			if(Mathf.DeltaAngle(transform.eulerAngles.x,0) > 25
			|| Mathf.DeltaAngle(transform.eulerAngles.x,0) < -25
			|| Mathf.DeltaAngle(transform.eulerAngles.z,0) > 25
			|| Mathf.DeltaAngle(transform.eulerAngles.z,0) < -25) {
				// steep and roleangle start at 0, so each is 1% of the tenth of the tilt. A
				// 30-degree pitch gives DeltaAngle(30,0) = -30, so steep = 0.01 × 3 = 0.03.
				steep = Mathf.Lerp(steep,-Mathf.DeltaAngle(transform.eulerAngles.x,0)/10,0.01f);
				roleangle = Mathf.Lerp(roleangle,Mathf.DeltaAngle(transform.eulerAngles.z,0)/10,0.01f);
				// Turning follows the sign of the roll, steering the body sideways on the slope.
				if(roleangle > 0) {
					ang = Mathf.Lerp(ang, 2,0.05f);
				} else {
					ang = Mathf.Lerp(ang, -2,0.05f);
				}
				transform.Translate(roleangle,0,steep);
			}
		}
		
		//------------------------------------------------
		//Spawner stuff
		//------------------------------------------------
		foreach (SkinnedMeshRenderer r in rend) {
			// infos reports the triangle count of any visible renderer; the last visible one in
			// the array wins.
			if(r.isVisible) {
				infos = r.sharedMesh.triangles.Length/3 + " triangles";
			}
			// Textures, LOD, scale and mass are reapplied every frame, so inspector changes at
			// runtime show up right away.
			r.materials[0].mainTexture = skin[BodySkin.GetHashCode()];
			r.materials[1].mainTexture = eyes[EyesSkin.GetHashCode()];
			lods.ForceLOD(LodLevel.GetHashCode());
		}
		transform.localScale = new Vector3 (scale,scale,scale);
		// Mass follows scale; for example, scale 0.25 gives mass 5.
		rg.mass = 20*scale;
	}

}
