/// <summary>
/// Sets the label at start from the current scene: Lobby, SelectMusic and Result each get their own
/// locale key, and other scenes keep the existing label.
/// </summary>
public class NextButton : CommonButton
{
	protected override void OnStart()
	{
		if (SceneManager.CurrentScene == SceneManager.SCENE.Lobby) {
			Label.text = LocaleData.Get( "name_lobby_btn_ready" );
		} else if (SceneManager.CurrentScene == SceneManager.SCENE.SelectMusic) {
			Label.text = LocaleData.Get( "name_select_music_btn_start" );
		} else if (SceneManager.CurrentScene == SceneManager.SCENE.Result) {
			Label.text = LocaleData.Get( "name_result_btn_next" );
		}
	}
}
