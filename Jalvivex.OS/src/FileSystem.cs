using System;
using System.IO;
using System.Reflection;

namespace Jalvivex.OS
{
    public static class FileSystem
    {

		/*
		1)	Делаем папку: FileSystem.CreateProgrammDataAppPath(AppName)
		В ней храним общие ресурсы, справки, руководства пользователя, лицензии.
		Индивидуальные конфиги храним в Roaming в папке по имени пользователя: FileSystem.CreateAppDataPath(AppName).

		2)	Делаем папку: FileSystem.CreateAppDataPath(AppName)
		В ней храним конфигурацию программы, индивидуальные настройки пользователя, т.е. все, что может настраиваться.		 
		*/

		/// <summary>
		/// Общие ресурсы программы, справка, руководства, лицензии (доступны всем пользователям).
		/// Создает папку в общей папке данных программ,
		/// возвращает полный путь к созданной папке
		/// </summary>
		public static string CreateProgrammDataAppPath(string appName)
		{
			string res = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), appName);

			// Directory.CreateDirectory also builds missing parent folders and does nothing if the
			// folder exists.
			if (!Directory.Exists(res))
			{
				Directory.CreateDirectory(res);
			}

			return res;
		}


		/// <summary>
		/// Индивидуальные настройки пользователя, которые он может менять.
		/// Создает папку в общей папке персональных данных (на каждого пользователя есть папка с настройками программ)
		/// возвращает полный путь к созданной папке
		/// </summary>
		public static string CreateAppDataPath(string appName)
		{
			// Unlike the common folder, this one lies in the roaming profile of the current user.
			string res = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), appName);

			if (!Directory.Exists(res))
			{
				Directory.CreateDirectory(res);
			}

			return res;
		}



		public static string AssemblyPath(Assembly assembly)
		{
			// Returns the folder of the component's file as loaded, so a shadow-copied assembly
			// still points to its original folder, not the cache.
			UriBuilder uri = new UriBuilder(assembly.CodeBase);
			// CodeBase is a file URI; Uri.UnescapeDataString turns escapes such as %20 back into
			// spaces, so a folder with spaces or non-Latin letters gives a usable path.
			return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
		}

		public static string AssemblyPath(Type type)
		{
			return AssemblyPath(Assembly.GetAssembly(type));
		}

    }
}
