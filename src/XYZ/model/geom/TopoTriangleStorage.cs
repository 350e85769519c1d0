/*
 * Keeps an ordered list of triangles together with a dictionary from each triangle to its list
 * index, so Contains and the duplicate check in Add are dictionary lookups. Add, Remove and Clear
 * keep the list and the dictionary in step.
 */
using System.Collections;
using System.Collections.Generic;


namespace XYZ.model.geom
{
    public class TopoTriangleStorage
    { 
        public void Add(TopoTriangle triangle)
        {
            int id;
            // A triangle the dictionary already holds is ignored, so each triangle appears once
            // and keeps its index.
            if (_idDict.TryGetValue(triangle, out id) == false)
            { 
                id = _triangles.Count;
                _idDict.Add(triangle, id);
                _triangles.Add(triangle);
            } 
        }

        public bool Remove(TopoTriangle triangle)
        {
            int id;
            if (_idDict.TryGetValue(triangle, out id))
            {
                _idDict.Remove(triangle);
                // For example, removing B from [A, B, C] leaves [A, C], and C's stored index drops
                // from 2 to 1.
                _triangles.RemoveAt(id);
                // The triangles after it move down one place, and so do their stored indexes.
                for (int i = id; i < _triangles.Count; i++)
                    _idDict[_triangles[i]] = i;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Yields from the list, so the order is insertion order with removed entries closed up.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            foreach (var triangle in triangles)
            {
                yield return triangle;
            }
        }

        public void Clear()
        {
            _triangles.Clear();
            _idDict.Clear();
        }

        public bool Contains(TopoTriangle test)
        {
            int id;
            return _idDict.TryGetValue(test, out id);
        }

        Dictionary<TopoTriangle, int> _idDict = new Dictionary<TopoTriangle, int>();
        List<TopoTriangle> _triangles = new List<TopoTriangle>();
        public List<TopoTriangle> triangles { 
            get { 
                return _triangles; 
            } 
        } 
        public int Count { 
            get { 
                return _triangles.Count;
            } 
        } 
    } 
} 
