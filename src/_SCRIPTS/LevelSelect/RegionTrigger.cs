using UnityEngine;

/// <summary>
/// Trigger que identifica la región del mapa.
/// </summary>
[RequireComponent(typeof(Collider))]
public class RegionTrigger : MonoBehaviour
{
    [SerializeField] private string regionName;
    /// <summary>
    /// Counts player colliders inside this trigger, so the name shows once and hides only when the
    /// last one leaves. For example, two enters then one exit keeps the panel up.
    /// </summary>
    int cols = 0;

    private void OnTriggerEnter(Collider other) {
        if (other.CompareTag("Player")) {

            // Si no hay más triggers activos se actualiza el nombre.
            if (cols <= 0)
                LevelSelectManager.main.SetRegion(true, Lang.GetString(regionName));

            cols++;
        }
    }

    private void OnTriggerExit(Collider other) {
        if (other.CompareTag("Player")) {
            cols--;

            // Ocultar el panel de la región.
            if(cols <= 0)
                LevelSelectManager.main.SetRegion(false);
        }
    }

}
