namespace Garberex.Const
{
	/// <summary>
	/// チュートリアルの進行ステップ
	/// The server's tutorial_step number is cast to this type, so the values run 0 to 7 in the
	/// order TutorialManager.NextStep walks them.
	/// </summary>
	public enum StepIds
	{
		Initialize = 0,
		UserSetting,
		PlayOpening,
		PlayOpSenario,
		PlayBattle,
		PlayEdSenario,
		Play1stHome,
		End,
	}
}
