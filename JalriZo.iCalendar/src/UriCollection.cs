using System;
using System.Collections;
using System.Text;

namespace JalriZo.iCalendar
{
	/**************************************************************************/
	/***** Класс: коллекция адресов
	/**************************************************************************/

	public class UriCollection : CollectionBase
	{
		public UriCollection() : base() {}

		/// <summary>
		/// Метод позволяет добавить адрес в коллекцию
		/// </summary>
		/// <param name="u">Адрес</param>

		public virtual void Add(Uri u)
		{
			// CollectionBase rejects null by default and keeps duplicates.
			this.List.Add(u);
		}

		/// <summary>
		/// Метод позволяет вставить адрес в коллекцию
		/// </summary>
		/// <param name="index">индекс</param>
		/// <param name="u">Адрес</param>

		public void Insert(Int32 index, Uri u)
		{
			this.List.Insert(index, u);
		}

		/// <summary>
		/// Метод позволяет удалить адрес из коллекции
		/// </summary>
		/// <param name="u">Адрес</param>

		public virtual void Remove(Uri u)
		{
			// CollectionBase throws ArgumentException when the address is not in the list.
			this.List.Remove(u);
		}

		/// <summary>
		/// Метод определяет присутствие в коллекции адреса
		/// </summary>
		/// <param name="u">Адрес</param>

		public bool Contains(Uri u)
		{
			// Contains and IndexOf compare with Uri.Equals, not by reference.
			return this.List.Contains(u);
		}

		/// <summary>
		/// Метод получает индекс адреса в коллекции
		/// </summary>

		public Int32 IndexOf(Uri u)
		{
			return this.List.IndexOf(u); 
		}

		/// <summary>
		/// Метод копирует значения коллекции в указанный массив
		/// </summary>

		public void CopyTo(Uri[] array, Int32 index)
		{
			this.List.CopyTo(array, index);
		}

		/// <summary>
		/// признак синхронизированного доступа к коллекции адресов
		/// </summary>

		public bool IsSynchronized
		{
			get { return this.List.IsSynchronized; }
		}

		/// <summary>
		/// объект синхронизации для коллекции адресов
		/// </summary>

		public object SyncRoot
		{
			get { return this.List.SyncRoot;}
		}

		/// <summary>
		/// Метод конвертирует коллекцию адресов в тип String
		/// </summary>

		public override string ToString()
		{
			// Each address is quoted and followed by a comma, then the last comma is cut. Two
			// addresses give two quoted values with one comma between them; an empty collection
			// gives an empty string.
			StringBuilder sb = new StringBuilder();
			foreach ( Uri uri in this )
			{
				sb.Append(StringUtils.Quote(uri));
				sb.Append(",");	
			}
			string ret = sb.ToString();
			if ( ret.Length > 0 )
				ret = ret.Substring(0, ret.Length-1);
			return ret;
		}

		/// <summary>
		/// Метод ищет адрес и возвращает ссылку на найденный объект
		/// </summary>
		/// <param name="UriValue">Адрес</param>
		public Uri FindUriByValue(string UriValue)
		{
			foreach ( Uri uri in this )
			{
				// Compares the exact, case-sensitive text of Uri.ToString, unlike Contains.
				// Returns the first match, or null when none matches.
				if ( uri.ToString() == UriValue )
					return uri;
			}
		return null;
	    }

		/// <summary>
		/// Получить адрес из коллекции по индексу
		/// </summary>
		public virtual Uri this[Int32 index] { get { return (Uri) this.List[index]; } }
	}
}
