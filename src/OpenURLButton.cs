using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking; // PHP takibi için gerekli

public class OpenURLButton : MonoBehaviour, IPointerClickHandler
{
    private const string TrackURL = "https://tracker.example/AssetStore/DemoData/track.php";

    [Header("Açılacak Linkler")]
    // Birden fazla link eklemek için bir liste (dizi) oluşturuyoruz
    [SerializeField] private string[] targetURLs = {
        "https://af.unity.com/ot/EXAMPLE_LINK_1/",
        "https://af.unity.com/ot/EXAMPLE_LINK_2/"
    };

    // Bu metod, objeye tıklandığında otomatik olarak çalışır
    public void OnPointerClick(PointerEventData eventData)
    {
        StartCoroutine(TrackAndOpen());
    }

    /// <summary>
    /// Links are handled in array order, each opened only after its own tracking request ends; an
    /// empty array sends and opens nothing.
    /// </summary>
    private IEnumerator TrackAndOpen()
    {
        // Listeideki her link için bir döngü başlatıyoruz
        foreach (string url in targetURLs)
        {
            // Güvenli URL oluştur
            string safeTargetLink = UnityWebRequest.EscapeURL(url);

            // Sunucuya takip isteği gönder
            using (UnityWebRequest req = UnityWebRequest.Get(TrackURL + "?link=" + safeTargetLink))
            {
                yield return req.SendWebRequest();

                // Only the query value is escaped; the link itself opens as written.
                Application.OpenURL(url);
            }
        }
    }
}
