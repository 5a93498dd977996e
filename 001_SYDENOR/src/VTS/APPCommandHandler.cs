using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace SYDENOR.VTS
{
	
	/// <summary>
	/// Generic singleton base for app-link commands. Subclasses implement ReadCommand and
	/// GetCommandKey. A queued command is dequeued only while _currentCommand is null, so commands
	/// are handled one at a time.
	/// </summary>
	public class APPCommandHandler<THandler> : PersistentSingleton<THandler> where THandler: APPCommandHandler<THandler>
	{
		private IntPtr _hWnd_Unity;
		public System.Action OnAnyChange {get;set;}

		protected AbstractArgumentCommand _currentCommand;	
		protected CommandHandler _commandHandler;
		protected Dictionary<string, AbstractArgumentCommand> _receivedCommand;
		protected override void Awake()
		{
			base.Awake();
			_commandHandler = CommandHandler.Instance;
			_receivedCommand = new Dictionary<string, AbstractArgumentCommand>();
			Utils.Log("APPCommandHandler is running");

			// The handle is captured once, in Awake, so that ParseAfterInit can bring this window
			// back to the front after each command.
			_hWnd_Unity = WindowsUtils.GetActiveWindow();

			// We also launch it here because our handler could be executed after
			// the the CommandHandler component because of the way unity works
			if(_commandHandler != null && _currentCommand == null && _commandHandler.CommandQueue.Count > 0)
				ReadCommand(_commandHandler.CommandQueue.Dequeue(), false);
		}

		protected override void OnDestroy()
		{
			if(_currentCommand != null)
			{
				_currentCommand = null;
			}
			
			base.OnDestroy();
		}

		void LateUpdate()
		{
			// Check if a command is waiting. Some commands need more loading before.
			// we display if only if we have nothing else to do
			if(_commandHandler != null && _currentCommand == null && _commandHandler.CommandQueue.Count > 0)
				ReadCommand(_commandHandler.CommandQueue.Dequeue(), false);
		}

		/// <summary>
		/// Read a Command
		/// </summary>
		/// <param name="uriCommand">The command</param>
		/// <param name="priority">Is it a priority command. Can change the display</param>
		public virtual void ReadCommand(Uri uriCommand, bool priority)
		{

		}

		/// <summary>
		/// Wait that the command is initialized and parse it
		/// </summary>
		/// <param name="command">The command objet</param>
		/// <param name="uriCommand">Uri command</param>
		/// <param name="priority">Is it a priority command</param>
		/// <returns></returns>
		protected IEnumerator ParseAfterInit(AbstractArgumentCommand command, Uri uriCommand, bool priority)
		{
			// This waits one frame at a time with no timeout. _currentCommand is only cleared at
			// the end of this coroutine, so nothing else is dequeued until the command
			// initializes.
			while(!command.Initialized)
				yield return null;
			
			// A command that fails to parse is neither stored nor reported, but the window is
			// still refocused and the slot is still freed.
			if(command.Parse(uriCommand))
			{
				command.AddCommand();
				CommandReceived();
			}

			WindowsUtils.SetForegroundWindowAltTab(_hWnd_Unity);
			_currentCommand = null;
		}

		public void CommandReceived()
		{
			 if (OnAnyChange != null) OnAnyChange();
		}

		public void AddCommand(string key, AbstractArgumentCommand command)
		{
			// Indexer assignment means a command with an existing key replaces the earlier one
			// instead of throwing.
			_receivedCommand[key] = command;
		}

		/// <summary>
		/// The base returns null, and a Dictionary lookup with a null key throws. Subclasses must
		/// override this for TryGetCommand, ContainCommand and ClearCommand to work.
		/// </summary>
		protected virtual string GetCommandKey<TCommand>()
		{
			return null;
		}

		public bool TryGetCommand<TCommand>(out TCommand result) where TCommand : AbstractArgumentCommand
		{
			if (_receivedCommand.TryGetValue(GetCommandKey<TCommand>(), out AbstractArgumentCommand v))
			{
				// If the stored command is not a TCommand, result is null while the method still
				// returns true.
				result = v as TCommand;
				return true;
			}
			result = null;
			return false;
		}

		public bool ContainCommand<TCommand>() where TCommand: AbstractArgumentCommand
		{
			return _receivedCommand.ContainsKey(GetCommandKey<TCommand>());
		}

		public void ClearCommand<TCommand>() where TCommand : AbstractArgumentCommand
		{
			// All connexion are cancelled (including previous)
			if(TryGetCommand(out TCommand command))
			{
				// This removes every key the command lists, not only the key it is stored under.
				List<string> liste = command.GetHeritageCommandKeys();
				foreach(string key in liste)
					_receivedCommand.Remove(key);
			}
		}

		public void ClearAllCommand()
		{
			_receivedCommand.Clear();
		}

		/// <summary>
		/// Add an item to the debug console 
		/// </summary>
		/// <param name="uri"></param>
		public static ConsoleItem CreateConsoleItem(Uri uri)
		{
			ConsoleItem consoleItem = ConsoleManager.Instance.Add("Command", uri.ToString());
			consoleItem.Add(ELogType.Info, "Scheme", uri.Scheme);
			consoleItem.Add(ELogType.Info, "Host", uri.Host);
			return consoleItem;
		}
	}
}
