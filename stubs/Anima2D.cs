// Anima2D stand-in (the 2D skinning package is not here): a sprite mesh renderer that only keeps its colour.
using UnityEngine;

namespace Anima2D
{
    public class SpriteMeshInstance : Component { public Color color = new(1, 1, 1); }
}
