using Welrilio.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace SeldeTix.Helpers
{
	/// <summary>
	/// Resolves environment variable values from settings, where each entry maps a variable name to
	/// a pair of settings key and default.
	/// </summary>
	public class EnvSetter
	{
		private readonly Dictionary<string, KeyValuePair<string, string>> _envVariables;

		public EnvSetter(Dictionary<string, KeyValuePair<string, string>> envVariables)
		{
			_envVariables = envVariables;
			// The constructor already sets the variables on the current process.
			ApplyToCurrentProcess();
		}

		private void ApplyToCurrentProcess()
		{
			foreach (var variable in _envVariables)
			{
				//if env variable not exists or not the same value then add to the current process
				var envVariableName = variable.Key;
				var envVariableValue = GetValue(variable.Value);
				string existsEnvVariable = Environment.GetEnvironmentVariable(envVariableName);
				// Variables are written only when they are missing or differ; a null resolved
				// value removes the variable.
				if (string.IsNullOrEmpty(existsEnvVariable) || existsEnvVariable != envVariableValue)
				{
					Environment.SetEnvironmentVariable(envVariableName, envVariableValue, EnvironmentVariableTarget.Process);
				}
			}
		}

		public string GetValue(KeyValuePair<string, string> v)
		{
			// Key is the settings key and Value is the default when that key is absent.
			return Config.Instance.GetValueFromConfig(v.Key, v.Value);
		}

		public void ApplyToProcessStartInfo(ProcessStartInfo startInfo)
		{
			foreach (var variable in _envVariables)
			{

				var envVariableName = variable.Key;
				var envVariableValue = GetValue(variable.Value);

				// Values are resolved again on every call, so settings changes made after
				// construction are picked up.
				startInfo.EnvironmentVariables[envVariableName] = envVariableValue;

				//to set the environment variable in the Environment other child process will inheritence from the it
				Environment.SetEnvironmentVariable(envVariableName, envVariableValue, EnvironmentVariableTarget.Process);

			}
		}
	}
}
