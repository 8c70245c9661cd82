/*
 * Shared state for both transcoding directions: the texture bank, a fresh set of id registries per
 * task, and the error slot Root reads.
 */
using System;
using UnityEngine;

namespace ProductCreator.Runtime.Bank.Transcoding
{
    abstract class TranscodeTaskBase
    {
        internal readonly ITextureBank textureBank;
        /// <summary>
        /// Null means success; Root and GenerateExceptionIfNotCompleted set it.
        /// </summary>
        internal Exception exception;
        internal readonly IdGenerators idGenerators = new IdGenerators();

        internal TranscodeTaskBase(ITextureBank textureBank)
        {
            this.textureBank = textureBank;
        }

        internal abstract void GenerateExceptionIfNotCompleted();
    }
}
