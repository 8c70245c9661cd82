/*
 * Signature of a transcoding step that works on a task passed by ref.
 */
namespace ProductCreator.Runtime.Bank.Transcoding
{
  delegate TranscodeResult TranscodeDelegate<T>(ref T task) where T : TranscodeTaskBase;
}
