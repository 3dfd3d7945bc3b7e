/*
 * Fills the city hall screen from the shared GameState: population, residents, total player worth,
 * city status, the editable city name, a resident tax figure and a population graph drawn as two
 * meshes. Initialize caches GameState.Instance before Setup, which reads it throughout. Setup
 * refreshes population tracking before drawing the graph from that list, and name edits go through
 * OnNewNameEntered to StateManager.
 */
using System.Collections.Generic;
using DG.Tweening;
using NanoUtils;
using UnityEngine;
using UnityEngine.UI;

public partial class CityHallMenu : BaseMenu, ILinkedMenu {

	#region Components

	[Header("Information Tab")]

	[SerializeField]
	private Text residentsTaxLabel;

	[SerializeField]
	private Text residentsLabel;

	[SerializeField]
	private Text populationLabel;

	[SerializeField]
	private Text cityWealth;

	[SerializeField]
	private Text cityStatusName;

	[SerializeField]
	private InputField cityNameField;

	[Header("Graph")]

	[SerializeField]
	private RectTransform graphBackground;

	[SerializeField]
	private MeshFilter graph;

	[SerializeField]
	private MeshFilter graphLine;

	#endregion

	/// <summary>
	/// Cached in Initialize; every method that reads it depends on Initialize having run first.
	/// </summary>
	private GameState gs;

	public ILinkedMenu CreateLinked() {
		return Create();
	}

	public static CityHallMenu Create() {
		return Load<CityHallMenu>();
	}

	protected override void Initialize() {
		gs = GameState.Instance;
		Setup();
		ShowCharacter(CharacterConfiguration.Instance.CityHallCharacter).AnimationHello(false);

		StateManager.Instance.CityHallVisited();
	}

	private void Setup() {
		populationLabel.text = string.Format("{0:n0}", gs.CityState.Residents);

		cityNameField.text = gs.CityState.CityName;
		cityNameField.characterLimit = Parameters.Instance.GetCityNameCharacterLimit();
		// Removing before adding keeps a repeated Setup from registering the validator twice.
		cityNameField.onValidateInput -= CityState.IsValidNameCharacter;
		cityNameField.onValidateInput += CityState.IsValidNameCharacter;

		cityStatusName.text = gs.CityState.CityStatus.Name;
		cityWealth.text = string.Format("{0:n0}", gs.PlayerState.TotalPlayerWorth);

		// Runs before PopulationTracking is read below, so the graph uses the updated list.
		StateManager.Instance.UpdatePopulationTracking();

		SetupGraph(gs.CityState.PopulationTracking);
		RefreshTaxCollectability();
	}

	/// <summary>
	/// Whether the name field was focused last frame, so Update can spot the frame focus begins.
	/// </summary>
	private bool focused;

	private void Update() {
		if (cityNameField.isFocused) {
			if (!focused) {
				focused = true;
				// The whole name is selected only on that first focused frame, leaving the cursor
				// free afterwards.
				cityNameField.selectionAnchorPosition = 0;
				cityNameField.selectionFocusPosition = cityNameField.text.Length;
			}
		} else {
			focused = false;
		}
	}

	/// <summary>
	/// Builds a filled area under the curve and a thick line along its top, in the background's
	/// local units; fewer than two samples leave both meshes untouched.
	/// </summary>
	private void SetupGraph(List<int> values) {
		if (values.Count < 2) {
			return;
		}

		int numValues = values.Count;

		List<Vector3> vertices = new List<Vector3>();
		List<Vector2> uv = new List<Vector2>();

		float maxValue = Mathf.Max(values.ToArray());
		// Flooring the maximum at 1 keeps the division finite when every sample is zero or below.
		maxValue = Mathf.Max(maxValue, 1);

		// Each sample adds a baseline vertex and a top vertex at the same x: for [0, 50, 100] the
		// maximum is 100, giving x of 0, 0.5, 1 and heights of 0, 0.5, 1 times the background
		// height.
		for (int i = 0; i < numValues; i++) {
			float xVal = (float) i / (numValues - 1);
			float yVal = values[i] / maxValue;

			vertices.Add(new Vector3(xVal * graphBackground.rect.width, 0));
			uv.Add(new Vector2(xVal, 0));
			Vector3 vert = new Vector3(xVal * graphBackground.rect.width, yVal * graphBackground.rect.height);
			Vector2 aUv = new Vector2(xVal, yVal);
			vertices.Add(vert);
			uv.Add(aUv);
		}

		List<int> triIndices = new List<int>();
		// Each pair of adjacent columns becomes a quad of two triangles, so those six vertices
		// give four triangles.
		for (int i = 0; i < vertices.Count - 2; i += 2) {
			triIndices.Add(i);
			triIndices.Add(i + 1);
			triIndices.Add(i + 2);
			triIndices.Add(i + 1);
			triIndices.Add(i + 3);
			triIndices.Add(i + 2);
		}

		Mesh m = new Mesh();
		m.SetVertices(vertices);
		m.SetUVs(0, uv);
		m.SetTriangles(triIndices.ToArray(), 0);

		graph.mesh = m;

		// Line
		List<Vector3> lineVertices = new List<Vector3>();
		List<Vector3> lineUv = new List<Vector3>();
		List<int> lineTriIndices = new List<int>();

		// The band runs from the data line to a copy shifted three units along each segment's
		// negative normal, so it lies on one side of the curve only.
		float halfWidth = 3;
		Vector3 lastStart = Vector3.zero;
		for (int i = 0; i < numValues - 1; i++) {
			float xVal0 = (float) i / (numValues - 1);
			float yVal0 = values[i] / maxValue;
			float xVal1 = (float) ( i + 1 ) / (numValues - 1);
			float yVal1 = values[i + 1] / maxValue;

			Vector3 start = new Vector3(xVal0 * graphBackground.rect.width, yVal0 * graphBackground.rect.height);
			Vector3 end = new Vector3(xVal1 * graphBackground.rect.width, yVal1 * graphBackground.rect.height);

			Vector3 diff = (end - start);
			Vector3 normal = new Vector3(-diff.y, diff.x).normalized * halfWidth;

			Vector3 normEnd = end - normal;

			// On the first segment the offset start is moved along the offset line to where it
			// meets x = 0, so the band starts at the left edge.
			if (lastStart == Vector3.zero) {
				lastStart = start - normal;
				LineLineIntersection(out lastStart, Vector2.zero, Vector2.up, lastStart, normEnd);
			}

			// Each segment adds four vertices: the offset corner from the previous join, both data
			// points, then the offset corner at its end.
			lineVertices.Add(lastStart);
			lineVertices.Add(start);
			lineVertices.Add(end);

			// The last corner is clipped to the vertical at the right edge; any other corner is
			// where this segment's offset line crosses the next one's, giving a mitred join.
			if (i == numValues - 2) {
				LineLineIntersection(out lastStart, lastStart, normEnd, new Vector2(graphBackground.rect.width, 0), new Vector2(graphBackground.rect.width, 1));
			} else {
				float xVal2 = (float) (i + 2) / (numValues - 1);
				float yVal2 = values[i + 2] / maxValue;
				Vector3 nextEnd = new Vector3(xVal2 * graphBackground.rect.width, yVal2 * graphBackground.rect.height);

				Vector3 nextDiff = nextEnd - end;
				Vector3 nextNormal = new Vector3(-nextDiff.y, nextDiff.x).normalized * halfWidth;

				Vector3 normNextEnd = nextEnd - nextNormal;
				Vector3 normStart = end - nextNormal;

				LineLineIntersection(out lastStart, lastStart, normEnd, normStart, normNextEnd);
			}

			lineVertices.Add(lastStart);

			// Segment i starts at vertex 4i and is filled as two triangles fanning from its first
			// corner.
			int triStart = i * 4;

			lineTriIndices.Add(triStart);
			lineTriIndices.Add(triStart + 1);
			lineTriIndices.Add(triStart + 2);

			lineTriIndices.Add(triStart);
			lineTriIndices.Add(triStart + 2);
			lineTriIndices.Add(triStart + 3);
		}

		for (int i = 0; i < lineVertices.Count; i++) {
			lineUv.Add(Vector2.zero);
		}

		Mesh lineMesh = new Mesh();
		lineMesh.SetVertices(lineVertices);
		lineMesh.SetUVs(0, lineUv);
		lineMesh.SetTriangles(lineTriIndices.ToArray(), 0);

		graphLine.mesh = lineMesh;
	}

	public void OnNewNameEntered() {

		cityNameField.text = cityNameField.text.Trim();

		// The handler branches on the field text when it runs: empty raises CityNameChanged with
		// the stored name, otherwise the message floats on the field and the stored name is put
		// back.
		StateManager.Instance.ChangeCityName(cityNameField.text, null, message => {
			if (string.IsNullOrEmpty(cityNameField.text)) {
				EventData data = EventData.Create(GameEvent.CityNameChanged, this);
				data.Add("name", gs.CityState.CityName);
				EventManager.Instance.CallEvent(data);
			} else {
				FloatingTextBillboard.CreateAsChild(message, cityNameField.transform);
				cityNameField.text = gs.CityState.CityName;
			}
		});
	}

	#region Tips

	private void RefreshTaxCollectability() {
		long now = NanoTime.CurrentTime;

		long residentTax = TransactionManager.Instance.GetResidentTax(0, now).Cash;
		// The resident tax cash from time 0 to now is scaled by the tax interval over 86400, so an
		// interval of 43200 halves it, then truncated to int.
		float residentTaxTime = residentTax * (Parameters.Instance.GetTimeBetweenResidentTax() / 86400f);
		residentsTaxLabel.text = NanoText.ToThousandsString((int) residentTaxTime);

		residentsLabel.text = string.Format("{0:n0}", gs.CityState.Residents);
	}

	#endregion

	private static bool LineLineIntersection(out Vector3 intersection, Vector3 a1, Vector3 a2, Vector3 b1, Vector3 b2) {
		return GraphRenderer.LineLineIntersection(out intersection, a1, a2, b1, b2);
	}
}
