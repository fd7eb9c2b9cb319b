/*
 * Implements IPlc with fixed answers: reads come from iapp or are zero, and the message queries
 * return an empty table and false.
 */
using System.Data;
using Channels;

namespace calrero
{
/// <summary>
/// Реализует доступ к сетевому порту
/// </summary>
public class NetAccess:IPlc
{
  int iapp=0;
  bool bapp=true;

  public NetAccess()
  {}

  public bool GetBit(int addr)
  {
    // Ignores addr and returns true while iapp's low bit is clear, also storing the result in
    // bapp.
    return bapp=(iapp&1)==0;
  }
  
  public void SetBit(int addr,bool bit)
  {
  }

  public int GetWord(int addr)
  {
  	return iapp&0xffff;
  }

  public void SetWord(int addr,int w)
  {
  }

  public int GetByte(int addr)
  {
  	return 0;
  }

  public void SetByte(int addr,int w)
  {
  }

  public int GetScanTime()
  {
    return 0;
  }

  //Получение таблицы текущих сообщений системы
  public DataTable GetCurrentMessages(string dt)
  {
    return new DataTable();
  }
  //Проверка наличия сообщений в системе
  public bool CheckCurrentMessages(string dt)
  {
    return false;
  }

  // Поставить собщение в очередь
  public void StoreMessage(int group,int val)
  {    
  }

}

}
