// Stand-in for the Unity engine: BoundsInt, a box of whole-number cells (position = minimum corner, size in cells).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public partial struct BoundsInt : IEquatable<BoundsInt>
    {
        private Vector3Int m_Position;
        private Vector3Int m_Size;

        public BoundsInt(int xMin, int yMin, int zMin, int sizeX, int sizeY, int sizeZ)
        {
            m_Position = new Vector3Int(xMin, yMin, zMin);
            m_Size = new Vector3Int(sizeX, sizeY, sizeZ);
        }

        public BoundsInt(Vector3Int position, Vector3Int size)
        {
            m_Position = position;
            m_Size = size;
        }

        public Vector3Int position { get { return m_Position; } set { m_Position = value; } }
        public Vector3Int size { get { return m_Size; } set { m_Size = value; } }

        public int x { get { return m_Position.x; } set { m_Position.x = value; } }
        public int y { get { return m_Position.y; } set { m_Position.y = value; } }
        public int z { get { return m_Position.z; } set { m_Position.z = value; } }

        public int xMin { get { return Math.Min(m_Position.x, m_Position.x + m_Size.x); } }
        public int yMin { get { return Math.Min(m_Position.y, m_Position.y + m_Size.y); } }
        public int zMin { get { return Math.Min(m_Position.z, m_Position.z + m_Size.z); } }
        public int xMax { get { return Math.Max(m_Position.x, m_Position.x + m_Size.x); } }
        public int yMax { get { return Math.Max(m_Position.y, m_Position.y + m_Size.y); } }
        public int zMax { get { return Math.Max(m_Position.z, m_Position.z + m_Size.z); } }

        public Vector3Int min { get { return new Vector3Int(xMin, yMin, zMin); } }
        public Vector3Int max { get { return new Vector3Int(xMax, yMax, zMax); } }

        public Vector3 center
        {
            get { return new Vector3(x + m_Size.x / 2f, y + m_Size.y / 2f, z + m_Size.z / 2f); }
        }

        public void SetMinMax(Vector3Int minPosition, Vector3Int maxPosition)
        {
            m_Position = minPosition;
            m_Size = maxPosition - minPosition;
        }

        // The max corner is outside the box, as in Unity.
        public bool Contains(Vector3Int position)
        {
            return position.x >= xMin && position.y >= yMin && position.z >= zMin
                && position.x < xMax && position.y < yMax && position.z < zMax;
        }

        // Every cell of the box, x fastest, then y, then z.
        public PositionEnumerator allPositionsWithin
        {
            get { return new PositionEnumerator(min, max); }
        }

        public struct PositionEnumerator : IEnumerator<Vector3Int>
        {
            private readonly Vector3Int _min;
            private readonly Vector3Int _max;
            private Vector3Int _current;

            public PositionEnumerator(Vector3Int min, Vector3Int max)
            {
                _min = min;
                _max = max;
                _current = min;
                _current.x = min.x - 1;
            }

            public PositionEnumerator GetEnumerator()
            {
                return this;
            }

            public bool MoveNext()
            {
                if (_min.x >= _max.x || _min.y >= _max.y || _min.z >= _max.z || _current.z >= _max.z)
                {
                    return false;
                }
                _current.x++;
                if (_current.x >= _max.x)
                {
                    _current.x = _min.x;
                    _current.y++;
                    if (_current.y >= _max.y)
                    {
                        _current.y = _min.y;
                        _current.z++;
                        if (_current.z >= _max.z)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }

            public void Reset()
            {
                _current = _min;
                _current.x = _min.x - 1;
            }

            public Vector3Int Current { get { return _current; } }

            object IEnumerator.Current { get { return Current; } }

            void IDisposable.Dispose()
            {
            }
        }

        public static bool operator ==(BoundsInt lhs, BoundsInt rhs)
        {
            return lhs.m_Position == rhs.m_Position && lhs.m_Size == rhs.m_Size;
        }

        public static bool operator !=(BoundsInt lhs, BoundsInt rhs)
        {
            return !(lhs == rhs);
        }

        public bool Equals(BoundsInt other)
        {
            return this == other;
        }

        public override bool Equals(object other)
        {
            return other is BoundsInt && Equals((BoundsInt)other);
        }

        public override int GetHashCode()
        {
            return m_Position.GetHashCode() ^ (m_Size.GetHashCode() << 2);
        }

        public override string ToString()
        {
            return string.Format("Position: {0}, Size: {1}", m_Position, m_Size);
        }
    }
}
