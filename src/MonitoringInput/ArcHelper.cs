using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace MonitoringInput
{
  /// <summary>
  /// Содержит в себе логику, чтобы класть полученные файлы (которые мы не удалили при приеме)  в папку "Архив, 
  /// учитывает ситуацию, когда там уже есть такой файл
  /// </summary>
  public class ArcHelper
  {
    private static Object __locker = new Object();

    /// <summary>
    /// Перемещает файл с именем fileName в папку Архив
    /// </summary>
    /// <param name="fileName">Имя перемещаего файла</param>
    /// <returns>Новое имя файла</returns>
    public static String MoveFileToArcFolder(String fileName)
    {
      // A single lock over choosing the name and moving the file, so two concurrent moves cannot
      // pick the same free name. The inner methods take the same lock again, which is allowed
      // because Monitor locks are re-entrant.
      lock (__locker)
      {
        String newFileName = getNewArcFileName(fileName);
        File.Move(fileName, newFileName);
        return newFileName;
      }
    }

    /// <summary>
    /// Выдает найденное в папке выданного списка имен файлов
    /// </summary>
    /// <param name="folder">Папка</param>
    /// <param name="fileExtension">Расширение</param>
    /// <returns>Список файлов</returns>
    private static IEnumerable<String> getFolderFiles(String folder, String fileExtension)
    {
      lock (__locker)
      {
        // The filter is lazy and the files are read once into an array, so later checks see the
        // folder as it was at that moment. The extension match is case-sensitive.
        return Directory.GetFiles(folder).Where(a => Path.GetExtension(a) == fileExtension);
      }
    }

    /// <summary>
    /// Получение нового имени файла
    /// </summary>
    /// <param name="fileName">Исходное имя файла</param>
    /// <returns></returns>
    private static String getNewArcFileName(String fileName)
    {
      lock (__locker)
      {
        // Получим список всех файлов в папке ConfigHelper.ArcFolderRoot с заданным расширением
        IEnumerable<String> fileNames = getFolderFiles(ConfigHelper.ArcFolderRoot, Path.GetExtension(fileName));
        // Формируем предварительное имя файла
        Int32 cnt = 0;
        // Numbering starts at zero. For "in.xml" the candidates are "in_000000.xml",
        // "in_000001.xml", and so on, until one is not in the list. The comparison is an exact
        // string match against full paths built the same way.
        String newFileName = generateNewFileName(ConfigHelper.ArcFolderRoot, fileName, cnt);
        // Сравниваем сформированное имя файла с полученным ранее списком файлов и увеличиваем значение cnt на 1, пока файл с таким именем существует в списке
        while (fileNames.Contains(newFileName))
          newFileName = generateNewFileName(ConfigHelper.ArcFolderRoot, fileName, ++cnt);
        return newFileName;
      }
    }

    /// <summary>
    /// Формирование имени файла  по правилу "ArcFolder/FileName_CNT.Extension"  
    /// например c:/Templates/Temp_000001.xml
    /// </summary>
    /// <param name="arcFolder">ArcFolder</param>
    /// <param name="fileName">Имя файла</param>
    /// <param name="cnt">CNT</param>
    /// <returns></returns>
    private static String generateNewFileName(String arcFolder, String fileName, Int32 cnt)
    {
      lock (__locker)
      {
        // D6 pads to six digits. From 1000000 onward the number simply gets longer, so names no
        // longer sort in numeric order.
        return String.Format("{0}_{1:D6}{2}", Path.Combine(arcFolder, Path.GetFileNameWithoutExtension(fileName)), cnt, Path.GetExtension(fileName));
      }
    }
  }
}
