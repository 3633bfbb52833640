using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameItems
{
    /// <summary>
    /// Surfaces and pieces a placed item can stand on or collide with. Trigger marks the combine
    /// points of a building piece.
    /// </summary>
    public enum BuildingTypes
    {
        Trigger,
        Ground,
        Foundation,
        Floor,
        Wall,
        Roof,
        Stairs,
        Furniture
    }

    /// <summary>
    /// Kinds of combine points a building piece offers to other pieces.
    /// </summary>
    public enum CombinedPoints
    {
        None,
        Foundation,
        Floor,
        Wall,
        Roof,
        Stairs,
        Door,
        Window
    }

    /// <summary>
    /// An item the player can place in the world: its placing rules for PlacingItemSystem, and the
    /// switch between the placing preview (Unplace) and the placed object (Place).
    /// </summary>
    public class PlaceItem : DB_Core
    {
        public static event Action itemPlaced;

        [Header("Placing checks")]
        public bool normalize;
        public string[] crossTags = new string[0];
        public bool isCheckDif;
        public bool CheckHeightByCorners;
        public float maxHeightDif = 1f;
        public Vector3 rayOffSet;
        public bool isCheckCollisions;
        public bool CheckBuildingSurface;
        public List<BuildingTypes> AcceptBuildingSurfaces = new List<BuildingTypes>();
        public List<BuildingTypes> ExceptionBuildingTypes = new List<BuildingTypes>();
        public BuildingTypes buildingType;

        [Header("Combining")]
        public bool requierCombine;
        public List<CombinedPoints> combineBuildName = new List<CombinedPoints>();
        public CombinedPoints placingID;
        public Vector3 deltaRotation;
        public bool RotateByNormal;
        public bool isMatrixPart;
        public Vector2 pointDelta;
        public int matrixId;

        // Colliders made triggers by Unplace, made solid again by Place.
        private Collider[] _solidColliders;

        /// <summary>
        /// Turns the preview into a placed object: its colliders are solid again and the other
        /// placeable parts of the object (chest, workbench…) are placed too.
        /// </summary>
        public void Place(bool isFromSave)
        {
            if (_solidColliders != null)
            {
                foreach (var coll in _solidColliders)
                    coll.isTrigger = false;
            }

            foreach (var placeAble in GetComponents<PlaceAble>())
                placeAble.Place(isFromSave);

            if (!isFromSave && itemPlaced != null)
                itemPlaced();
        }

        /// <summary>
        /// Makes the object a placing preview: its solid colliders become triggers, so the
        /// placing rays pass through it and it pushes nothing.
        /// </summary>
        public void Unplace()
        {
            if (_solidColliders == null)
                _solidColliders = GetComponentsInChildren<Collider>().Where(coll => !coll.isTrigger).ToArray();

            foreach (var coll in _solidColliders)
                coll.isTrigger = true;
        }
    }
}
