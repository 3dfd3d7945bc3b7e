using UnityEngine;
using UnityEngine.UI;

/*
* Menu for features locked behind a level requirement
*/
public class FeatureLockPopup : BaseMenu {
    [SerializeField]
    private GameObject airportLogo;

    [SerializeField]
    private GameObject trainStationLogo;

    [SerializeField]
    private GameObject coopLogo;

    [SerializeField]
    private GameObject servicesLogo;

    [SerializeField]
    private GameObject airportImage;

    [SerializeField]
    private GameObject trainStationImage;

    [SerializeField]
    private GameObject coopImage;

    [SerializeField]
    private GameObject servicesImage;

    [SerializeField]
    private Text unlockLevelLabel;

    [SerializeField]
    private Text descriptionLabel;

    [SerializeField]
    private GameObject requirementOverlay; // Overlay to hide the Lock when requirement is fulfilled


    public static FeatureLockPopup Create(Feature feature) {
        var menu = Load<FeatureLockPopup>();        
        menu.Init(feature);

        return menu;
    }


    private void Init(Feature feature) {
        // Show logo
        airportLogo.SetActive(feature == Feature.AirportRequests);
        trainStationLogo.SetActive(feature == Feature.TrainRequests);
        coopLogo.SetActive(feature == Feature.Coop);
        servicesLogo.SetActive(feature == Feature.Services);
        // Show image
        airportImage.SetActive(feature == Feature.AirportRequests);
        trainStationImage.SetActive(feature == Feature.TrainRequests);
        coopImage.SetActive(feature == Feature.Coop);
        servicesImage.SetActive(feature == Feature.Services);

        int featureLevel;
        // The overlay's active state is simply the return value of the parameter lookup. The label
        // below shows featureLevel whether or not that lookup applied.
        requirementOverlay.SetActive(Parameters.Instance.GetLevelForFeatureIfApplicable(feature, out featureLevel)); // Deactivate Lock overlay if level requirement is fulfilled
        unlockLevelLabel.text = featureLevel.ToString();   // Show level required to unlock the feature               

        // Show description
        descriptionLabel.text = GameController.Instance.Strings.Get("FeatureDescription." + feature);
    }
}
