using System.Collections.Generic;
using Xunit;
using Xunit.Abstractions;
namespace Tests {
public class ScratchH345 {
	ITestOutputHelper o; public ScratchH345(ITestOutputHelper o){this.o=o;}
	[Fact] public void Dbg() {
		string output = Play.Run(null, "show");
		o.WriteLine(Play.Screen(output)); var go = Player.PlayerScreen.FindPath("Home/username");
		o.WriteLine(go == null ? "null" : (go.activeSelf + " [" + go.GetComponent<UnityEngine.UI.Text>().text + "] " + go.transform.parent?.name));
		var av = Player.PlayerScreen.FindPath("Home/avatar");
		o.WriteLine(av == null ? "null" : (av.activeSelf + " "));
	}
}}
