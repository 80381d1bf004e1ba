using Tools.Neural;

/// <summary>
/// Learning modules that turn a bot's state into variables for the bot to act on.
/// </summary>
public abstract class BotModuleBase : Module
{

	 //the result of the module to give to the bot
	public abstract Variable[] Run(BotBrain brain);
}
