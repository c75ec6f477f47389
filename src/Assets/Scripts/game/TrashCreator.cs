/*
 * At Start, scatters Count decorations across a 100×100 square centred on the world origin, each
 * parented to this object. With RandomTrash set, each is a new sprite object picked from Trash,
 * tinted with TrashColor and placed at z 0.49. Otherwise each is a copy of trash1 at z 0, tilted
 * −27° about x.
 */
using UnityEngine;

public class TrashCreator : MonoBehaviour
{
    public Sprite[] Trash;
    public Color TrashColor;
    public GameObject trash1;
    public bool RandomTrash;
    public int Count = 100;

    // Use this for initialization
    void Start()
    {
        for (int i = 0; i < Count; i++)
        {
            if (RandomTrash)
            {
                Vector3 Point = Random.Range(-50f, 50f) * Vector3.right + Random.Range(-50f, 50f) * Vector3.up + Vector3.forward * 0.49f;
                Sprite TrashSprite = Trash[Random.Range(0, Trash.Length)];
                CreateTrash(TrashSprite, Point);
            }
            else
            {
                Vector3 Point = Random.Range(-50f, 50f) * Vector3.right + Random.Range(-50f, 50f) * Vector3.up;
                Instantiate(trash1, Point, Quaternion.Euler(-27, 0, 0), this.transform);
            }
        }
    }

    /// <summary>
    /// The Vector2 parameter drops z, so depth is set to 0.49 again here; the sprite's name labels
    /// the new object.
    /// </summary>
    public void CreateTrash(Sprite sprite, Vector2 point)
    {
        GameObject obj = new GameObject("TrashSprite_" + sprite.name);
        obj.transform.position = new Vector3(point.x, point.y, 0.49f);
        obj.transform.parent = this.transform;
        SpriteRenderer rend = obj.AddComponent<SpriteRenderer>();
        rend.sprite = sprite;
        rend.color = TrashColor;
    }
}
