// Stand-in for the interview runtime's wrapper (the runtime is a separate web component of the product, not in the
// repository). The test-interview page (EvmeDex.Platform.Service GetInterviewController) loads it and calls HD$.AttachSession. It shows what
// the interview API (EvmeDex.Core.InterviewService InterviewController) gives: the session's current interview and a Finish button, then the
// documents the finish answer lists. It asks no questions; TestBrowser (EvmeDex.Platform.TestBrowser) calls HDInvoke, _setError and toggleInterview.
var HD$ = {};

(function () {
	var host, title, status, documents, links;

	function add(parent, tag, text) {
		var element = document.createElement(tag);
		if (text !== undefined)
			element.textContent = text;
		parent.appendChild(element);
		return element;
	}

	function call(method, url, done) {
		var request = new XMLHttpRequest();
		request.open(method, url);
		request.setRequestHeader("Accept", "application/json");
		request.onload = function () {
			if (request.status >= 200 && request.status < 300)
				done(request.responseText ? JSON.parse(request.responseText) : null);
			else
				_setError(method + " " + url + ": " + request.status, request.responseText);
		};
		request.onerror = function () { _setError(method + " " + url, "The interview service did not answer."); };
		request.send();
	}

	// A FinishInterviewResponse: its documents as links, its assembly errors as text.
	function showFinished(finished) {
		documents.textContent = "";
		(finished.AvailableDocuments || []).forEach(function (doc) {
			var link = add(add(documents, "li"), "a", doc.Title);
			link.href = doc.Url;
		});
		(finished.AssemblyErrors || []).forEach(function (error) { add(documents, "li", error).className = "hd-error"; });
	}

	function showState() {
		call("GET", links.State, function (state) {
			if (state.CurrentInterview)
				title.textContent = state.CurrentInterview;
			if (state.PendingEndOfInterview)
				showFinished(state.PendingEndOfInterview);
		});
	}

	HD$.AttachSession = function (sessionID, sessionUrl, options) {
		host = document.getElementById("hdMainDiv");
		var theme = add(document.head, "link");
		theme.rel = "stylesheet";
		theme.href = "stylesheets/" + options.Theme;
		title = add(host, "h1");
		var finish = add(host, "button", "Finish");
		status = add(host, "p");
		documents = add(host, "ul");
		call("GET", sessionUrl, function (metadata) {
			links = metadata;
			showState();
			finish.onclick = function () {
				call("POST", links.FinishInterviewUrl, function (finished) {
					showFinished(finished);
					showState();
				});
			};
		});
	};

	// TestBrowser runs its page scripts through HDInvoke(name, arguments...).
	window.HDInvoke = function (name) {
		return window[name].apply(window, Array.prototype.slice.call(arguments, 1));
	};

	window._setError = function (message, description) {
		status.className = "hd-error";
		status.textContent = message + (description ? ": " + description : "");
	};

	// The stand-in keeps no answers of its own, so there is no page state to push: TestBrowser goes on at once.
	window.UpdateSessionState = function (guid) {
		window.chrome.webview.hostObjects.testBrowserWebViewApi.ContinueAjax(guid);
	};

	window.toggleInterview = function () {
		status.className = "";
		status.textContent = "This stand-in has one interview view.";
	};
}());
