using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;

public class DiscordButton : MonoBehaviour, IPointerClickHandler
{
    private const string TrackURL = "https://tracker.example/AssetStore/DemoData/track.php";
    private const string TargetURL = "https://discord.gg/examplecode";

    // Bu metod, objeye tıklandığında otomatik olarak çalışır
    public void OnPointerClick(PointerEventData eventData)
    {
        StartCoroutine(TrackAndOpen());
    }

    /// <summary>
    /// The link opens only after the tracking request ends, and its result is never checked, so a
    /// failed or slow request delays the link but never blocks it.
    /// </summary>
    private IEnumerator TrackAndOpen()
    {
        // Hedef URL'yi güvenli hale getir
        string safeTargetLink = UnityWebRequest.EscapeURL(TargetURL);

        // 1. Takip sunucusuna isteği gönder
        using (UnityWebRequest req = UnityWebRequest.Get(TrackURL + "?link=" + safeTargetLink))
        {
            // İsteği yapıyoruz ve PHP'nin cevap vermesini bekliyoruz.
            yield return req.SendWebRequest();

            // 2. Takip işlemi bittiğine göre linki aç
            Application.OpenURL(TargetURL);
        }
    }
}
