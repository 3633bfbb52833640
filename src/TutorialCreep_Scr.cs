/*
 * Drives a tutorial creature that chases the player and slows time as it gets close. IEUpdate runs
 * as a coroutine until Health.Percents reaches 0. Each frame it finds the player by tag if needed,
 * waits out a "roar" animation, steers the NavMeshAgent at the player, feeds its forward speed to
 * the animator and turns it toward the player. Distance bands then set off a jump, then slow
 * motion, then the player's attack. After death, the time scale and attack speed are restored, and
 * Destroy stops and disables the agent and collider.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

public class TutorialCreep_Scr : EnvironmentObject
{
    public Transform player;
    public Collider rigidCollider;
    public Animation creepAnim;
    public Animator creepAnimator;
    Vector3 oldPos;
    public Transform selfTrans;
    public NavMeshAgent navMesh;
    public GameObject[] dropPrafabs;
    public const float endTime = 0.05f;

    public IEnumerator IEUpdate()
    {
        creepAnimator.enabled = true;
        // The attack animation runs at four times its normal speed for the whole encounter and is
        // set back to 1 after the loop.
        PlayerAttack.instance.anim.speed = 4f;
        while (Health.Percents > 0)
        {
            yield return null;
            if (player == null)
            {
                if (GameObject.FindGameObjectWithTag("Player") == null) continue;
                player = GameObject.FindGameObjectWithTag("Player").transform;
            }

            while (creepAnimator.GetCurrentAnimatorStateInfo(0).IsName("roar"))
                yield return null;

            navMesh.stoppingDistance = 0;
            if (navMesh.enabled)
                navMesh.SetDestination(player.position);
                
            var differencePosition = transform.position - oldPos;
            oldPos = transform.position;
            differencePosition = transform.InverseTransformDirection(differencePosition);
            // Movement is measured in the creature's local space, so only forward motion counts.
            // Dividing by unscaled delta time keeps the speed in real seconds during slow motion,
            // and the clamp keeps it between 0 and navMesh.speed.
            var speedFW = Mathf.Clamp((differencePosition.z) / Time.unscaledDeltaTime, 0, navMesh.speed);
            creepAnimator.SetFloat("State", Mathf.Lerp(creepAnimator.GetFloat("State"), speedFW, Time.unscaledDeltaTime * 2));
            var distance = Vector3.Distance(selfTrans.position, player.transform.position);

            var oldRot = selfTrans.rotation;
            selfTrans.LookAt(player.transform.position);
            // Only about unscaledDeltaTime of the turn is blended in each frame, so the creature
            // turns gradually.
            selfTrans.rotation = Quaternion.Lerp(oldRot, selfTrans.rotation, Time.unscaledDeltaTime * 1);
             
            // The bands are checked from nearest to farthest, so only one applies per frame. For
            // example, at distance 3.8 only the 1/4 time scale is set, and within 3 the player
            // attacks along the main camera's forward ray.
            if (distance < 3)
            {
                PlayerAttack.instance.Attack(new Ray(Camera.main.transform.position, Camera.main.transform.forward));
            }
            else if (distance < 3.5f)
            {
                Time.timeScale = endTime;
                UserControl.Instance.SetAgresive(true);
            }
            else if (distance < 4f)
            {
                Time.timeScale = 1f / 4f;
            }
            else if (distance < 4.5f)
            {
                Time.timeScale = 2f / 4f;
            }
            else if (distance < 5f)
            {
                creepAnimator.SetTrigger("Jump");
            }
        }

        Time.timeScale = 1f;
        PlayerAttack.instance.anim.speed = 1f;
        Debug.LogError("LionDead");
        creepAnimator.SetBool("Dead", true);
    }

    public override bool Destroy()
    {
        if (gameObject.activeSelf && GetComponent<NavMeshAgent>().enabled) GetComponent<NavMeshAgent>().Stop();
        if (navMesh.isActiveAndEnabled) navMesh.Stop();
        navMesh.enabled = false;
        rigidCollider.enabled = false;
        return true;
    }
}
