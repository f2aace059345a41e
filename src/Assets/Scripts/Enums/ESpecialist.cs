// Values are bit indices (PlayerPrefs "AllObtainedSpecialists").
public enum ESpecialist
{
    Banker,
    Builder,
    Comedian,
    Engineer,
    Entrepreneur,
    Gardener,
    Geologist,
    HRManager,
    Hydrologist,
    Logistician,
    Musician,
    Scientist,
    Speleologist
}
