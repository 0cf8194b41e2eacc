using System;
using System.Collections;
using System.Text;

namespace JalriZo.iCalendar
{
	/**************************************************************************/
	/***** Класс: коллекция типов ресурсов
	/**************************************************************************/

	public class ResourceCollection : CollectionBase
	{
		#region Конструктор

		/// <summary>
		/// Конструктор, создает коллекцию типов ресурсов по умолчанию
		/// </summary>

		public ResourceCollection()
		{}

		/// <param name="resources">Список типов ресурсов
		/// разделенных запятыми</param>
		/// <summary>
		/// Конструктор, создает коллекцию типов ресурсов с учетом переданных параметров
		/// </summary>

		public ResourceCollection(string resources)
		{
			// Split keeps spaces and empty entries, so "a, b" yields "a" and " b", and an empty
			// string yields one empty entry. A null argument throws.
			string[] resourceList = resources.Split(',');
			for ( int i = 0; i < resourceList.Length; i++ )
			{
				// Duplicates are kept, since Add does no checking.
				Add(resourceList[i]);
			}
		}

		#endregion


		/**************************************************************************/
		/***** Методы: ICollection
		/**************************************************************************/

		#region Методы: ICollection

		/// <summary>
		/// Метод позволяет добавить тип ресурса в коллекцию
		/// </summary>

		public virtual void Add(string c)
		{
			this.List.Add(c);
		}

		/// <summary>
		/// Метод позволяет вставить тип ресурса в коллекцию
		/// </summary>

		public void Insert(Int32 index, string c)
		{
			this.List.Insert(index, c);
		}

		/// <summary>
		/// Метод позволяет удалить тип ресурса из коллекции
		/// </summary>

		public virtual void Remove(string c)
		{
		    // CollectionBase throws ArgumentException when no equal item exists, and removes only
		    // the first match.
		    this.List.Remove(c);
		}

		/// <summary>
		/// Метод определяет присутствие в коллекции типа ресурса
		/// </summary>

		public bool Contains(string c)
		{
			return this.List.Contains(c);
		}

		// Метод получает индекс типа ресурса в коллекции

		public Int32 IndexOf(string c)
		{
			return this.List.IndexOf(c); 
		}

		/// <summary>
		/// Метод копирует значения коллекции в указанный массив
		/// </summary>

		public void CopyTo(string[] array, Int32 index)
		{
			this.List.CopyTo(array, index);
		}

		/// <summary>
		/// признак синхронизированного доступа к коллекции типов ресурсов
		/// </summary>

		public bool IsSynchronized
		{
			get { return this.List.IsSynchronized; }
		}

		/// <summary>
		/// объект синхронизации для коллекции типов ресурсов
		/// </summary>

		public object SyncRoot
		{
			get { return this.List.SyncRoot; }
		}
		#endregion

		#region Методы: дополнительные

		/// <summary>
		/// Метод ищет тип ресурса и возвращает ссылку на найденный объект
		/// </summary>
		/// <param name="category">Тип ресурса</param>
		public string FindResource(string category)
		{
			foreach ( string typeResource in this )
			{
				// String == compares values, case-sensitively, and the stored instance is
				// returned.
				if ( typeResource == category )
					return typeResource;
			}
			return null;
		}

		/// <summary>
		/// Метод конвертирует коллекцию типов ресурсов в тип String
		/// </summary>

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			foreach ( string typeResource in this )
			{
				// Items are joined without escaping, so an item containing a comma splits into
				// several when passed back to the constructor.
				sb.Append(typeResource);
				sb.Append(",");	
			}
			string ret = sb.ToString();
			// Drops the trailing comma, so ["a","b"] gives "a,b". An empty collection returns an
			// empty string.
			if ( ret.Length > 0 )
				ret = ret.Substring(0, ret.Length-1);

			return ret;
		}

		#endregion


		#region Свойства

		/// <summary>
		/// Получить тип ресурса из коллекции по индексу
		/// </summary>
		public virtual string this[Int32 index] { get { return (string) this.List[index]; } }

		#endregion
	}
}
