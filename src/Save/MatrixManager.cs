using System.Collections.Generic;
using GameItems;
using UnityEngine;

namespace Save
{
    /// <summary>
    /// Keeps the grids of combined building pieces: each grid has an id (PlaceItem.matrixId) and
    /// holds its pieces with their cell, counted from the grid's first piece.
    /// </summary>
    public class MatrixManager : MonoBehaviour
    {
        private static MatrixManager _instance;

        private readonly Dictionary<int, List<PlaceItem>> _matrices = new Dictionary<int, List<PlaceItem>>();
        private readonly Dictionary<PlaceItem, Vector2> _cells = new Dictionary<PlaceItem, Vector2>();
        private int _lastMatrixId;

        public static MatrixManager instance
        {
            get
            {
                if (_instance == null)
                    _instance = new GameObject("MatrixManager").AddComponent<MatrixManager>();
                return _instance;
            }
        }

        private void Awake()
        {
            _instance = this;
        }

        /// <summary>
        /// Adds a placed piece to the grid of root (the piece it was combined to) at delta from
        /// root's cell; without a root the piece starts a grid of its own. The piece is saved with
        /// the other placed objects.
        /// </summary>
        public void NewElement(PlaceItem root, PlaceItem data, int matrixId, Vector2 delta)
        {
            if (root == null)
            {
                NewMatrix(data);
            }
            else
            {
                // A root placed outside any grid here (or loaded from a save) starts one now.
                if (!_matrices.ContainsKey(matrixId) || !_cells.ContainsKey(root))
                    matrixId = NewMatrix(root);

                data.matrixId = matrixId;
                _matrices[matrixId].Add(data);
                _cells[data] = _cells[root] + delta;
            }

            SaveController.instance.objects.Add(data.gameObject);
        }

        private int NewMatrix(PlaceItem root)
        {
            int id = ++_lastMatrixId;
            root.matrixId = id;
            _matrices[id] = new List<PlaceItem> { root };
            _cells[root] = Vector2.zero;
            return id;
        }
    }
}
