/*
 * Steps a material's texture offset through a grid of tiles.x by tiles.y frames at speed frames
 * per unscaled second, in both edit and play mode, wrapping back to frame 0.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SpriteSheetAnimator : MonoBehaviour {

    Material mat;

    float nextFrame;

    [SerializeField]
    Vector2 tiles = new Vector2(1f, 1f);
    [SerializeField]
    float speed = 1f;
    public int index = 0;

    public float row;
    public float column;


    void Start()
    {
        mat = GetComponent<Renderer>().material;

        if (mat == null)
        {
            return;
        }

        mat.mainTextureScale = tiles;
    }
 
    void Update()
    {
        if (Time.unscaledTime < nextFrame)
        {
            return;
        }

        // Unscaled time keeps it animating while the game's time scale is changed or zero.
        nextFrame = Time.unscaledTime + 1 / speed;

        float tilesX = 1f / tiles.x;
        float tilesY = 1f / tiles.y;

        mat.mainTextureScale = new Vector2(tilesX, tilesY);

        // With tiles 4 by 2, index 5 gives row 2 and column 1, since both divide by tiles.y; the
        // offset is then (1 - 2 × 0.25, 1 - 1 × 0.5) = (0.5, 0.5).
        row = Mathf.Floor(index / tiles.y);
        column = index % tiles.y;

        mat.mainTextureOffset = new Vector2(1f - row * tilesX, 1f - column * tilesY);

        if (++index >= tiles.x * tiles.y )
        {
            index = 0;
        }
    }

    void OnDrawGizmos()
    {
        

    }
}
