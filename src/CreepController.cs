/*
 * A creature on a NavMesh takes a target from its reaction-sphere trigger, and an attack coroutine
 * deals damage after a delay. Its coroutines run on the parent CreepSpawnSpot, so Destroy stops
 * them there. Destroy marks it dead, stops the agent, schedules a respawn with that spawn spot and
 * detaches from it. SetActiveCreep readies it for reuse by restoring health, the idle state and
 * the agent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
[RequireComponent(typeof(AudioSource))]
public class CreepController : EnvironmentItemSource
{
	public enum State
	{
		attack,
		run,
		idle,
		death,
		walk,
		patrol
	}
	[SerializeField]
	private State m_creepState;
	[SerializeField]
	private float reactionDistance;
	public float attackDistance;
	[SerializeField]
	private int damageScores;
	[SerializeField]
	private string randomAttackName = "attack";
	public Vector3 randomPoint;
	/// <summary>
	/// Looked up on every access; after Destroy detaches the transform, it no longer finds a spawn
	/// spot.
	/// </summary>
	CreepSpawnSpot spawner => GetComponentInParent<CreepSpawnSpot>();
	private SphereCollider reactionSphere;
	private NavMeshAgent _navMeshAgent;
	[SerializeField]
	private AnimationClip[] attackAnimations;
	[SerializeField]
	private float attackDistanceBonus = 1f;
	[SerializeField]
	private AudioClip[] attackSounds;
	public Collider rigidCollider;
	public bool isCanAttack;
	private AudioSource _audioSource;
	private float distanceToTarget;
	private IEnumerator attack;
	public float walkSpeed;
	private Vector3 oldPos;
	private Vector3 differencePosition;
	public Transform boss;
	public bool toTheHome;
	public bool isDead;
	public Transform enemy;
	public Transform enemyPride;
	public State creepState
	{
		get
		{
			return m_creepState;
		}
		set
		{
			m_creepState = value;
		}
	}
	public int id;
	/// <summary>
	/// Cached on first use so GetComponent runs only once.
	/// </summary>
	private SphereCollider _reactionSphere
	{
		get
		{
			if (reactionSphere == null)
			{
				reactionSphere = GetComponent<SphereCollider>();
			}
			return reactionSphere;
		}
	}
	private NavMeshAgent navMeshAgent
	{
		get
		{
			if (_navMeshAgent == null)
			{
				_navMeshAgent = GetComponent<NavMeshAgent>();
			}
			return _navMeshAgent;
		}
	}
	public override void Start()
	{
		base.Start();
		_audioSource = GetComponent<AudioSource>();
		SetReactionDistance(reactionDistance);
	}
	public override bool Destroy()
	{
		creepState = State.death;
		enemy = null;
		enemyPride = null;
		// The agent is stopped only when the object is active and the agent is enabled.
		if (gameObject.activeSelf && navMeshAgent.enabled)
			navMeshAgent.Stop();
		if (GetComponentInParent<CreepSpawnSpot>().changeTargetCorr != null)
		{
			spawner.StopCoroutine(GetComponentInParent<CreepSpawnSpot>().changeTargetCorr);
			GetComponentInParent<CreepSpawnSpot>().changeTargetCorr = null;
		}
		navMeshAgent.enabled = false;
		if (attackCor != null)
		{
			spawner.StopCoroutine(attackCor);
			attackCor = null;
		}
		rigidCollider.enabled = false;
		// This must run before SetParent(null) below, because the lookup goes through the parent.
		GetComponentInParent<CreepSpawnSpot>().Respawn(480, id);
		transform.SetParent(null);
		GetComponentInChildren<Animation>().Play("death");
		enabled = false;
		return true;
	}
	public void SetActiveCreep(bool state)
	{
		SetActiveCreep(state, false);
	}
	public void SetActiveCreep(bool state, bool checkSphere)
	{
		// The first activation defaults walkSpeed to half the agent speed, e.g. 6 gives 3.
		if (walkSpeed == 0f)
		{
			walkSpeed = navMeshAgent.speed / 2;
		}
		transform.GetChild(0).gameObject.SetActive(state);
		navMeshAgent.enabled = state;
		enabled = state;
		// The collider is re-enabled on deactivation as well as activation.
		rigidCollider.enabled = true;
		Health.CurrentValue = Health.MaxValue;
		creepState = State.idle;
		isDead = !state;
	}
	public Vector3 RandomizePoint(float sphereMulti)
	{
		// Centre is spawner.randomPoint, or the spawner itself when toTheHome, plus a random
		// offset within radius sphereMulti, raised by sphereMulti; e.g. sphereMulti 5 lifts it 5
		// units.
		Vector3 point = ((!toTheHome) ? spawner.randomPoint : spawner.transform.position) + Random.insideUnitSphere * sphereMulti + Vector3.up * sphereMulti;
		NavMeshHit hit;
		// The NavMesh is searched within three times sphereMulti, and a hit is kept only above
		// height 10; otherwise the spawner position is used.
		if (NavMesh.SamplePosition(point, out hit, sphereMulti * 3, NavMesh.AllAreas))
		{
			if (hit.position.y > 10f)
			{
				return hit.position;
			}
		}
		return spawner.transform.position;
	}
	public void SetReactionDistance(float value)
	{
		reactionDistance = value;
		_reactionSphere.radius = reactionDistance;
	}
	public void OnTriggerEnter(Collider collider)
	{
		// The first target sticks; new triggers are ignored until enemy is cleared.
		if (enemy != null)
		{
			return;
		}
		if (collider.CompareTag("Player"))
		{
			enemyPride = null;
			enemy = collider.transform;
		}
		else if (collider.CompareTag("Creeps") && collider.transform.parent != transform.parent && collider.transform.GetComponent<CreepController>().creepState != State.death && creepState != State.death)
		{
			// If neither creep can attack, the encounter is dropped and both targets are cleared.
			if (!collider.transform.GetComponent<CreepController>().isCanAttack && !isCanAttack)
			{
				enemyPride = null;
				enemy = null;
				return;
			}
			enemyPride = collider.transform.parent;
			enemy = collider.transform;
		}
	}
	public IEnumerator attackCor;
	/// <summary>
	/// Waits attackRate seconds, then damages the target passed in if it is within attackDistance +
	/// attackDistanceBonus, e.g. 2 + 1 = 3 units.
	/// </summary>
	public IEnumerator AttackCor(float attackRate, Transform enemy)
	{
		yield return new WaitForSeconds(attackRate);
		if (enemy != null)
		{
			if ((transform.position - enemy.position).magnitude <= attackDistance + attackDistanceBonus)
			{
				if (enemy.GetComponent<EnvironmentObject>())
				{
					enemy.GetComponent<EnvironmentObject>().GetDamage(damageScores, GameItems.DamageType.Null);
				}
				if (attackSounds.Length > 0)
				{
					_audioSource.PlayOneShot(attackSounds[Random.Range(0, attackSounds.Length)]);
				}
			}
		}
		// Cleared at the end, hit or miss, so another attack coroutine can be started.
		attackCor = null;
	}
}
