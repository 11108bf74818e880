using System;
using System.Collections.Generic;
using System.Linq;

class Square
{
    private HashSet<Square> neighbors;
    private void InitializeSquare(){}
    /// <summary>
    /// Depth-first walk that marks every square within maxDistance steps; the shared map of best
    /// remaining steps stops cycles from recursing forever.
    /// </summary>
    private void _find_accessable(int maxDistance, HashSet<Square> hit) {
        this._find_accessable(maxDistance, hit, new Dictionary<Square, int>());
    }
    private void _find_accessable(int maxDistance, HashSet<Square> hit, Dictionary<Square, int> best) {
        hit.Add(this);
        best[this] = maxDistance;
        // A negative starting maxDistance never reaches zero and would walk the whole connected
        // grid.
        if (maxDistance == 0) {return;}
        foreach(Square sq in this.neighbors) {
            // A square already reached with at least as many remaining steps is skipped; a shorter
            // path found later revisits it.
            int prev;
            if (!best.TryGetValue(sq, out prev) || prev < maxDistance-1) {
                sq._find_accessable(maxDistance-1, hit, best);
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
