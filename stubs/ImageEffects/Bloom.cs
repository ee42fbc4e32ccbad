// Stand-in for the Standard Assets Bloom camera effect (no renderer), in the global namespace as the game names it.
using UnityEngine;

public class Bloom : MonoBehaviour
{
}
