/*
 * Runs one game at a time across playable devices: StartGame records a GameStatistic, then starts
 * each available device on a background task, collecting them in a MAC-keyed map. Those background
 * starts are chained into one pending task, which AddDeviceToGame extends and which ReplaceDevice
 * and StopGame wait on before touching devices. StopGame stops every device in the map, empties it
 * and marks the game ended. Calls are expected in the order StartGame, then any adds or
 * replacements, then StopGame or StopReadGameStatistic.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObreFen.Common;
using ObreFen.Common.Extensions;
using ObreFen.Server.Statistic;

namespace ObreFen.Server
{
	class GameEngine
	{
		private GameStatistic _currentGame;
		private readonly FileLog _serverLog;
		/// <summary>
		/// Set only while StartGame or StopGame runs its synchronous part, so one of them refuses
		/// to start while the other is still underway.
		/// </summary>
		private bool _gamestateProcessInProgress;
		/// <summary>
		/// Holds only devices whose start went through, keyed by MAC address; this is the set that
		/// StopGame stops.
		/// </summary>
		private ConcurrentDictionary<System.Net.NetworkInformation.PhysicalAddress, IPlayableDevice> _devicesInGame = new ConcurrentDictionary<System.Net.NetworkInformation.PhysicalAddress, IPlayableDevice>();
		// The devices' starts still on their way: a stop or a replacement waits for them, so that it reaches every device in the game.
		private Task _devicesStarting = Task.CompletedTask;

		public GameEngine(FileLog serverLog)
		{
			_serverLog = serverLog;
		}
		public GameStatistic CurrentGame => _currentGame;
		public IResult StartGame(StartGameParameters parameters, IEnumerable<IPlayableDeviceContract> devices)
		{
			if (CurrentGame != null && CurrentGame.IsGameFinished == false)
				return Result.GenerateFail("Game is in process");

			if (_gamestateProcessInProgress)
			{
				return Result.GenerateFail("Game processing in progress");
			}

			try
			{
				var startTime = DateTime.UtcNow + parameters.GameDelay;
				_gamestateProcessInProgress = true;
				// Devices that report themselves unavailable are left out of the game and the
				// statistic.
				var availableDevices = devices.Where(x => x.AvailableForGame()).Cast<IPlayableDevice>().ToList();
				_currentGame = new GameStatistic(startTime, parameters, availableDevices, _serverLog);
				// A fresh map per game drops the previous game's devices.
				_devicesInGame = new ConcurrentDictionary<System.Net.NetworkInformation.PhysicalAddress, IPlayableDevice>(new ServerPhysicalAddressComparer());

				// The starts are not awaited here, so the success result returns before any device
				// has started.
				_devicesStarting = Task.WhenAll(availableDevices
					.Select(x => Task.Run(() =>
					{
						try
						{
							if (x == null)
								return;
							x.SetTeamMask(parameters.TeamMask);
							x.StartGame(CurrentGame.GameId, startTime, parameters.GameDuration);
							var deviceToGame = x as IPlayerAssignedDevice;
							(deviceToGame?.Player as PlayerAssignment)?.MobilePlayer?.StartGame(CurrentGame.GameId, (int)parameters.GameDelay.TotalSeconds, startTime, parameters, x.MacAddress);
							// The device joins the map only after its start calls succeed, so a
							// device that threw is never stopped later.
							_devicesInGame.TryAdd(x.MacAddress, x);
						}
						catch (Exception exception)
						{
							x.Log("Unable to start game on device " + x.DeviceName + ": " + exception.Message, Log.LogMessageType.Error);
						}
					}
					)).ToArray());
				return GameStartResult.GenerateSuccess(_currentGame);
			}
			finally
			{
				_gamestateProcessInProgress = false;
			}
		}

		public IResult AddDeviceToGame(IEnumerable<IPlayableDeviceContract> devices)
		{
			if (CurrentGame == null || CurrentGame.IsGameFinished)
				return Result.GenerateFail("Game is finished");

			// An empty list leaves the game and the pending starts unchanged.
			if (!devices.Any())
				return Result.GenerateSuccess();

			var availableDevices = devices.Where(x => x.AvailableForGame()).Cast<IPlayableDevice>().ToList();

			_devicesStarting = Task.WhenAll(availableDevices
				.Select(x => Task.Run(() =>
				{
					// Late devices get the game's original start time and duration, not a fresh
					// delay.
					x.SetTeamMask(_currentGame.TeamMask);
					x.StartGame(CurrentGame.GameId, _currentGame.StartTime, _currentGame.Duration);
					_devicesInGame.TryAdd(x.MacAddress, x);
					CurrentGame.AddDevice(x);
				}
				)).Append(_devicesStarting).ToArray());
			return GameStartResult.GenerateSuccess(_currentGame);
		}

		public IResult ReplaceDevice(IPlayableDevice oldDevice, IPlayableDevice newDevice)
		{
			const int newGameDelay = 0;

			if (CurrentGame == null || CurrentGame.IsGameFinished)
				return Result.GenerateFail("Game is finished");

			// Blocks until all pending starts finish; WaitAny does not rethrow a start's
			// exception.
			Task.WaitAny(_devicesStarting);
			oldDevice.StopGame();
			IPlayableDevice removedDevice;
			_devicesInGame.TryRemove(oldDevice.MacAddress, out removedDevice);

			var newStartTime = DateTime.UtcNow.AddSeconds(newGameDelay);
			// The new device gets only the game's remaining time: with a game starting at time T
			// that lasts 600 s, a replacement at T + 240 s gets 360 s.
			var newDuration = _currentGame.StartTime + _currentGame.Duration - TimeSpan.FromSeconds(newGameDelay) - DateTime.UtcNow;
			newDevice.SetTeamMask(_currentGame.TeamMask);
			newDevice.StartGame(CurrentGame.GameId, newStartTime, newDuration);
			_devicesInGame.TryAdd(newDevice.MacAddress, newDevice);
			CurrentGame.ReplaceDevice(oldDevice.MacAddress, newDevice);

			return GameStartResult.GenerateSuccess(_currentGame);
		}

		public IResult StopGame()
		{
			if (_gamestateProcessInProgress)
			{
				return Result.GenerateFail("Game processing in progress");
			}

			try
			{
				_gamestateProcessInProgress = true;
				Task.WaitAny(_devicesStarting);
				// A snapshot is taken so the map can be cleared while the stop tasks still run.
				var devicesToStop = _devicesInGame.Values.ToList();
				// The stop tasks are launched but not awaited, so the result may return before the
				// devices have stopped.
				devicesToStop
					.Select(x => Task.Run(() =>
					{
						if (x == null)
							return;
						try
						{
							x.StopGame();
							var playerAssignmentDevice = x as IPlayerAssignedDevice;
							(playerAssignmentDevice?.Player as PlayerAssignment)?.MobilePlayer?.StopGame(CurrentGame.GameId);
						}
						catch (Exception e)
						{
							x.Log("Unable to stop game on device: " + e.Message, Log.LogMessageType.Error);
						}
					}
					)).ToArray();

				_devicesInGame.Clear();
				if (CurrentGame != null)
				{
					CurrentGame.SetEndGame();
				}

				return GameStopResult.GenerateSuccess(devicesToStop.Cast<IPlayableDeviceContract>().ToList());
			}
			finally
			{
				_gamestateProcessInProgress = false;
			}
		}

		public IResult StopReadGameStatistic()
		{
			// An unfinished game is ended first, then its statistic reading is stopped; with no
			// game at all, nothing happens and success is still returned.
			if (CurrentGame?.IsGameFinished == false)
				CurrentGame.SetEndGame();
			CurrentGame?.StopReadGameStatistic();
			return Result.GenerateSuccess();
		}
	}
}
