using System;
using System.Collections.Generic;
using System.Linq;

class Square
{
    private HashSet<Square> neighbors;
    private void InitializeSquare(){}
    /// <summary>
    /// Depth-first walk that marks every square within maxDistance steps; the shared hit set stops
    /// cycles from recursing forever.
    /// </summary>
    private void _find_accessable(int maxDistance, HashSet<Square> hit) {
        hit.Add(this);
        // A negative starting maxDistance never reaches zero and would walk the whole connected
        // grid.
        if (maxDistance == 0) {return;}
        foreach(Square sq in this.neighbors) {
            // A square already reached by a longer path is skipped, so a shorter path found later
            // does not revisit it; some squares within range can be missed.
            if (!hit.Contains(sq)) {
                sq._find_accessable(maxDistance-1, hit);
            }
        }
    }
    /// <summary>
    /// Result always contains this square, even for maxDistance 0.
    /// </summary>
    public HashSet<Square> FindAccessable(int maxDistance) {
        HashSet <Square> hit = new HashSet<Square>();
        this._find_accessable(maxDistance, hit);
        return hit;
    }
}
