/*
 * Gives each vehicle its own copy of the material with a random color and a headlight that turns
 * on at night while the vehicle is driving. Init, or Start when autoStart is set, runs the color
 * and headlight setup. After that, a repeating call every two seconds switches the headlight and
 * the special animators.
 */
using System;
using UnityEngine;

public class VehiclePresenter : MonoBehaviour {

    [SerializeField]
    private Animator[] specialAnimators;

    public Material material;

    public MeshFilter mainMesh;
    public bool       autoStart;

    public GameObject headlight;

    protected VehicleController controller;

    public bool randomizeColor = true;
    protected Color vehicleColor = Color.white;
    
    void Start() {
        if (autoStart) {
            // A null controller is allowed; SwitchHeadlights then treats the vehicle as always
            // driving.
            Init(null);
        }
    }

    public void Init(VehicleController aController) {
        controller = aController;

        RandomizeColor();
        AddHeadlights();
    }

    public void RandomizeColor() {
        Material mat = material;
        // The color is set on this new copy, so the material that was assigned stays untinted.
        material = new Material(mat);
        NanoUtils.Utility.SwapMaterials(this.gameObject, mat, material);

        if (randomizeColor) {
            // Each channel is drawn from 0 to 1 on its own.
            vehicleColor = new Color(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f));
            material.SetColor("_Color", vehicleColor);
        }
    }

    public void AddHeadlights() {
        if (mainMesh == null) {
            mainMesh = gameObject.GetComponentInChildren<MeshFilter>();
        }

        if (headlight == null) {
            headlight = Instantiate<GameObject>(Assets.Load<GameObject>("Vehicles/Headlight-prefab"));
            headlight.transform.SetParent(this.gameObject.transform, false);

            if (mainMesh != null) {
                var bounds = mainMesh.sharedMesh.bounds;

                // Shifts the headlight along negative local z by half the mesh depth plus 0.5;
                // with extents.z 1.2 it moves 1.7 units.
                headlight.transform.localPosition -= new Vector3(0, 0, .5f + bounds.extents.z);
            }
        }

        headlight.SetActive(false);

        // A random first delay of up to 2 seconds spreads the switching of many vehicles over
        // different frames.
        InvokeRepeating("SwitchHeadlights", UnityEngine.Random.Range(0f, 2f), 2f);
    }

    public void SwitchHeadlights() {
        float ctime = DayNightController.Instance.NormalizedTime;

        bool driving = controller == null || controller.CurrentState == VehicleController.VehicleState.Driving;

        // The light is on only in the second half of the normalized day cycle and while driving.
        headlight.SetActive(ctime > 0.5f && driving);

        for (int i = 0; i < specialAnimators.Length; i++) {
            // Animators that are not initialized are skipped.
            if (specialAnimators[i].isInitialized) {
                specialAnimators[i].SetBool("Active", driving);
            }
        }
    }
}
