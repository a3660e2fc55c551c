/*
 * Moves its object 2 units down along its own local axis on each Move call.
 */
using UnityEngine;

public class PlaceHolderPressPlatform : MonoBehaviour
{
    public void Move()
    {
        transform.Translate(Vector3.down*2f);
    }
}
