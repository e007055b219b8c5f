/*
 * Marks a board cell as open; GamePlayer closes it once a symbol is placed.
 */
using UnityEngine;

public class Target : MonoBehaviour
{
    public bool active = true;
}
