/*
 * Spawns a particle effect where the user first touches or clicks on the canvas, and destroys each
 * effect after its start lifetime.
 */
using UnityEngine;

public class TouchParticles : MonoBehaviour
{
    public GameObject particlesAsset;
    public Canvas myCanvas;

    void Start()
    {

    }

    void Update()
    {
        if (myCanvas != null)
        {
            if ((Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began) || Input.GetMouseButtonDown(0))
            {
                Vector2 localPosition;

                // Input.mousePosition is used for touches too. It is converted into the canvas's
                // local space with its world camera, then back into a world position.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(myCanvas.transform as RectTransform, Input.mousePosition, myCanvas.worldCamera, out localPosition);
                Vector3 p = myCanvas.transform.TransformPoint(localPosition);
                var particles = Instantiate(particlesAsset).GetComponent<ParticleSystem>();


                particles.gameObject.transform.position = p;

                // Reads startLifetime.constant, so the delay matches the particle lifetime only
                // when that lifetime is a single constant.
                Destroy(particles.gameObject, particles.main.startLifetime.constant);
            }
        }
    }
}
