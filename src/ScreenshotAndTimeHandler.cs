using UnityEngine;
using UnityEngine.InputSystem; // Unity 6 Yeni Input Sistemi için gerekli
using System;

public class ScreenshotAndTimeHandler : MonoBehaviour
{
    [Header("Screenshot Ayarları")]
    [Range(1, 5)]
    [Tooltip("Çözünürlük çarpanı (1=Normal, 2=2 Katı)")]
    public int screenshotScale = 1;

    [Header("Slow Motion Ayarları")]
    [Range(0.01f, 1f)]
    [Tooltip("Ağır çekim hızı (0.1f çok yavaştır)")]
    public float slowMotionSpeed = 0.2f;

    private bool isSlowMotion = false;

    void Update()
    {
        // Unity 6 Yeni Input Sistemi ile F1 ve F2 kontrolü
        if (Keyboard.current == null) return;

        // F1: Ağır Çekim Toggle
        if (Keyboard.current.f1Key.wasPressedThisFrame)
        {
            ToggleSlowMotion();
        }

        // F2: Ekran Görüntüsü
        if (Keyboard.current.f2Key.wasPressedThisFrame)
        {
            TakeScreenshot();
        }
    }

    private void ToggleSlowMotion()
    {
        isSlowMotion = !isSlowMotion;

        if (isSlowMotion)
        {
            // The fixed step scales by the same factor so physics keeps about 50 steps per real
            // second; at 0.2 it becomes 0.004 s.
            Time.timeScale = slowMotionSpeed;
            // Fizik hesaplamaları da hıza ayak uydurmalı
            Time.fixedDeltaTime = 0.02f * Time.timeScale;
            Debug.Log($"<b><color=yellow>[Slow Motion]</color></b> Aktif: {slowMotionSpeed}");
        }
        else
        {
            // Both go back to 1 and 0.02 s, not to whatever they held before slow motion.
            Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
            Debug.Log("<b><color=white>[Normal Hız]</color></b> Aktif.");
        }
    }

    /// <summary>
    /// A scale of 2 doubles each axis, so a 1920x1080 screen saves as 3840x2160.
    /// </summary>
    public void TakeScreenshot()
    {
        // Masaüstü yolunu bulur (Windows/Mac/Linux uyumlu)
        string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

        // Unity 6 formatında tarih (yyyy-MM-dd_HH-mm-ss)
        string timestamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
        // Names have one-second resolution, so two captures in the same second share a path.
        string fileName = $"Unity6_Capture_{timestamp}.png";
        string fullPath = System.IO.Path.Combine(desktopPath, fileName);

        // Screenshot çekme (Works in both Editor and Build)
        ScreenCapture.CaptureScreenshot(fullPath, screenshotScale);

        Debug.Log($"<b><color=#00FF00>[FOTOĞRAF]</color></b> Masaüstüne kaydedildi: {fullPath}");

    }
}
