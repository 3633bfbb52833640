using System;
using CnControls;
using GameItems;
using UnityEngine;

/// <summary>
/// The tutorial's boat: a use (the use button near it) seats the player, who rides in it, and another sets him ashore
/// at the exit point. While he sits the move axes steer it; RigidbodyMove drives it along a direction in its own space
/// (z ahead, x turning).
/// </summary>
public class GameBoat : InteractableBase
{
    public static event Action<bool> OnBoatSeat;

    [SerializeField] private Transform _seat;
    [SerializeField] private Transform _exit;
    [SerializeField] private float _speed = 5f;
    [SerializeField] private float _turnSpeed = 30f;

    private Transform _passenger;
    private Transform _passengerParent;

    public override bool DontDestroyOnUse
    {
        get { return true; }
    }

    public override bool canInteract
    {
        get { return true; }
    }

    public override float interactTime
    {
        get { return 0.5f; }
    }

    public override string path
    {
        get { return IconPath.PickupIcon.ToString(); }
    }

    public void RigidbodyMove(Vector3 direction)
    {
        transform.Rotate(0f, direction.x * _turnSpeed * Time.deltaTime, 0f);
        transform.position += transform.forward * direction.z * _speed * Time.deltaTime;
    }

    public override void Use()
    {
        if (_passenger == null)
        {
            _passenger = PlayerStats.instance.transform;
            _passengerParent = _passenger.parent;
            _passenger.SetParent(transform);
            _passenger.position = _seat.position;
        }
        else
        {
            _passenger.SetParent(_passengerParent);
            _passenger.position = _exit.position;
            _passenger = null;
        }

        if (OnBoatSeat != null)
        {
            OnBoatSeat(_passenger != null);
        }
    }

    private void Update()
    {
        if (_passenger == null) return;

        var direction = new Vector3(CnInputManager.GetAxis("Horizontal"), 0f, CnInputManager.GetAxis("Vertical"));
        if (direction != Vector3.zero)
        {
            RigidbodyMove(direction);
        }
    }

    private void LateUpdate()
    {
        if (_passenger != null)
        {
            _passenger.position = _seat.position;
        }
    }
}
