/*
 * Wraps a Task Scheduler library to manage one scheduled task for the archive program.
 * ArchiveAction builds the command, pointing at Archive.exe beside this assembly, that
 * CreateScheduledTask registers together with a caller-supplied trigger, asking the user for
 * credentials. The remaining methods look up a task by name to read its state or to enable or
 * disable it, and one opens the Task Scheduler console. Each method creates its own TaskService
 * connection.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Windows;
using IxviVex.UI.Act;
using Microsoft.Win32.TaskScheduler;
using Action = Microsoft.Win32.TaskScheduler.Action;
using Trigger = Microsoft.Win32.TaskScheduler.Trigger;

namespace IxviVex
{
	internal class ScheduledTask
	{
		/// <summary>
		/// The methods below each take their own taskName parameter, which hides this constant
		/// inside them.
		/// </summary>
		public const string taskName = "Document Archive";

		/// <summary>The action of the archive task: Archive.exe beside this program, given the settings file.</summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static ExecAction ArchiveAction(string settingsFilename)
		{
			// Location is the full path of the assembly file, so its parent directory, taken next,
			// is the program folder.
			var applicationFolder = System.Reflection.Assembly.GetExecutingAssembly().Location;
			String filePath = System.IO.Directory.GetParent(applicationFolder).FullName;
			// The settings path is made absolute and wrapped in quotes, so "a.json" run from C:\x
			// becomes "C:\x\a.json" and survives spaces as one argument.
			return new ExecAction(filePath + @"\Archive.exe", "\"" + System.IO.Path.GetFullPath(settingsFilename) + "\"", filePath);
		}

		/// <summary>
		/// Returns the task's state, or null when the task is missing or the lookup throws.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static TaskState? GetScheduledTask(string taskName)
		{
			var taskService = new TaskService();
			try
			{
				return taskService.GetTask(taskName).State;
			}
			catch
			{
				// ignored
			}

			return null;
		}

		/// <summary>
		/// Returns the registered task, or null once the user cancels the credentials dialog.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Task CreateScheduledTask(string taskCreator, string taskName, string taskDescription,
			Trigger trigger, ExecAction action, bool enabled)
		{
			var runAsAdmin = false;
			var taskService = new TaskService();
			try
			{
				var taskDefinition = taskService.NewTask();

				// General Settings
				taskDefinition.RegistrationInfo.Author = taskCreator;
				taskDefinition.RegistrationInfo.Description = taskDescription;
				taskDefinition.Settings.Enabled = enabled;
				taskDefinition.Settings.Hidden = false;
				taskDefinition.Settings.Priority = ProcessPriorityClass.Normal;

				// Trigger
				taskDefinition.Triggers.Add(trigger);

				// The actual action/command to run
				taskDefinition.Actions.Add(action);

				if (runAsAdmin)
				{
					return taskService.RootFolder.RegisterTaskDefinition(taskName, taskDefinition);
				}

				// A failed registration shows an error and reopens the dialog, so only success or
				// cancel leaves this loop.
				while (true)
				{
					// with log in and password
					var credentials = new EnterCredentialsForm(WindowsIdentity.GetCurrent().Name);
					var result = credentials.ShowDialog();
					// ShowDialog yields a nullable bool, so both false and null count as cancel.
					if (result == true)
					{
						try
						{
							if (credentials.runWhenLoggedIn)
							{
								// Registers under default logon without storing a password.
								return taskService.RootFolder.RegisterTaskDefinition(taskName, taskDefinition);
							}

							// CreateOrUpdate replaces any existing task of the same name and
							// stores the entered password.
							return taskService.RootFolder.RegisterTaskDefinition(taskName, taskDefinition,
								TaskCreation.CreateOrUpdate,
								credentials.username, credentials.password, TaskLogonType.Password, "");
						}
						catch (Exception ex)
						{
							MessageBox.Show(Resources.ErrorSchedulingTask + ex.Message, Resources.ERROR,
								MessageBoxButton.OK, MessageBoxImage.Error);
						}
					}
					else
					{
						break;
					}
				}
			}
			finally
			{
				// Runs on every exit, including the returns inside the loop.
				taskService?.Dispose();
			}

			return null;
		}

		/// <summary>
		/// Enables the task rather than running it, and ignores failures.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void StartScheduledTask(string taskName)
		{
			var taskService = new TaskService();
			try
			{
				taskService.GetTask(taskName).Enabled = true;
			}
			catch
			{
				// ignored
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void StopScheduledTask(string taskName)
		{
			var taskService = new TaskService();
			try
			{
				taskService.GetTask(taskName).Enabled = false;
			}
			catch
			{
				// ignored
			}
		}

		/// <summary>
		/// Falls back to mmc.exe under Program Files when the snap-in file is absent from System32.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void OpenTaskScheduler()
		{
			var proc = new Process();
			proc.StartInfo.FileName = Environment.GetEnvironmentVariable("SystemRoot") + @"\System32\taskschd.msc";
			if (System.IO.File.Exists(proc.StartInfo.FileName))
			{
				proc.StartInfo.Arguments = "";
			}
			else
			{
				proc.StartInfo.FileName =
					Environment.GetEnvironmentVariable("ProgramFiles") + @"\Common Files\Microsoft Shared\MMC\mmc.exe";
				proc.StartInfo.Arguments = @"taskschd.msc";
				// If both variables are unset, the concatenation gives an empty string.
				proc.StartInfo.WorkingDirectory = Environment.GetEnvironmentVariable("WorkingDrive") +
				                                  Environment.GetEnvironmentVariable("WorkingPath");
			}

			proc.Start();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ScheduledTask()
		{
		}
	}
}
