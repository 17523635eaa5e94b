/*
 * Holds tunable checker-stacking values in a ScriptableObject and exposes them through static
 * accessors. Current loads the asset from Resources once and caches the result, a null included.
 * StackOvershoot and PointOffset read from that cached asset and fall back to 1 and 0 when it is
 * absent.
 */
using UnityEngine;

/// <summary>
/// Tavla pulu yığın ayarları — Unity'de Create menüsünden asset olarak oluşturulur,
/// Resources/TavlaPulAyarlari adıyla bulunur. Asset yoksa kod varsayılanıyla çalışılır (hiçbir şey bozulmaz).
/// </summary>
[CreateAssetMenu(menuName = "ARKADASH/Tavla Pul Ayarları", fileName = "TavlaPulAyarlari")]
public class TavlaPulAyarlari : ScriptableObject
{
    static TavlaPulAyarlari current;
    static bool loaded;
    public static TavlaPulAyarlari Current
    {
        get
        {
            if (!loaded)
            {
                current = Resources.Load<TavlaPulAyarlari>("TavlaPulAyarlari");
                // Marking loaded even when Load returns null stops repeated Resources lookups for
                // a missing asset.
                loaded = true;
            }
            return current;
        }
    }

    // --- Yığın hizalama ---
    [Tooltip("Hanede yığılan pulların perspektif kaymasının düzeltmesi. 0: pullar hanenin tam ortasına dizilir; büyüdükçe yığın kaymanın tersine daha çok itilir (pul sayısı arttıkça etkisi artar).")]
    [Range(-1f, 3f)] public float yiginHizalama = 1f;
    public static float StackOvershoot => Current != null ? Current.yiginHizalama : 1f;

    // --- Hane bazlı kaydırma ---
    [Tooltip("Her hanenin (Element 0 = 1. hane … Element 23 = 24. hane) bütün pullarıyla birlikte yatay kaydırması. Tahta birimi: 0.1 yaklaşık pul çapının dokuzda biri. Artı ve eksi yönleri tahtada deneyerek gör.")]
    [Range(-0.5f, 0.5f)] public float[] haneKaydirma = new float[24];
    public static float PointOffset(int point)
    {
        TavlaPulAyarlari a = Current;
        if (a == null || a.haneKaydirma == null) return 0f;
        // Board points are 1-based, so point 1 reads index 0 and point 24 reads index 23.
        int i = point - 1;   // 1..24
        // Point 0, point 25, or an array shortened in the inspector gives zero offset instead of
        // throwing.
        if (i < 0 || i >= a.haneKaydirma.Length) return 0f;
        return a.haneKaydirma[i];
    }
}
