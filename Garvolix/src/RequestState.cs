using UnityEngine;

/// <summary>
/// Holds a web request, its response and an error message; all start as null.
/// </summary>
public class RequestState {
	// This class stores the state of the request.
	public System.Net.WebRequest webRequest;
	public System.Net.WebResponse webResponse;
	public string errorMessage;
	public RequestState() {
		webRequest = null;
		webResponse = null;
		errorMessage = null;
	}
}
