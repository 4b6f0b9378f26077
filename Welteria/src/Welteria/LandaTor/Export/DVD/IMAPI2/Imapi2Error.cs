using System;

namespace Welteria.LandaTor.Export.DVD.IMAPI2
{
    /// <summary>
    /// A lookup from IMAPI2 HRESULT values to English text. It holds no fields, so both overloads
    /// depend only on their argument. The class has no access modifier, so it is internal to its
    /// assembly, while the nested enum is public.
    /// </summary>
    class Imapi2Error
    {
        /// <summary>
        /// The class is not declared static, so this private constructor is what stops code outside
        /// the class from creating instances. Every member is static.
        /// </summary>
        private Imapi2Error() { }

        /// <summary>
        /// Entry point for a raw HRESULT held as an object. The casts below turn the signed value
        /// into the unsigned enum, so negative failure codes can match the uint constants.
        /// </summary>
        public static string GetErrorMessage(object errorCode)
        {
            // Unboxing needs the boxed value to be exactly an int. A boxed uint, long or ErrorCode
            // throws InvalidCastException, and null throws NullReferenceException. Neither case
            // produces a fallback message, so the caller sees the exception.
            int val = (int)errorCode;
            // The unchecked conversion keeps the bit pattern: int -1062600190 becomes uint
            // 0xC0AA0202. If this file is ever built with checked arithmetic, every negative value
            // throws OverflowException here. That includes every code with the high bit set, which
            // covers all the failure codes.
            uint uVal = (uint)val;
            // Casting to an enum never fails, even when the value matches no member. Such values
            // go to the default case of the switch. Example: int -1062600190, which is 0xC0AA0202,
            // maps to E_IMAPI_RECORDER_MEDIA_NO_MEDIA and returns "There is no media in the
            // device."
            ErrorCode errorVal = (ErrorCode)uVal;
            return GetErrorMessage(errorVal);
        }

        /// <summary>
        /// Never returns null: every case returns a string literal and anything else gets the
        /// default text. All texts are fixed English literals, and no localization or argument
        /// formatting is applied.
        /// </summary>
        public static string GetErrorMessage(ErrorCode errorCode)
        {
            // Each case returns at once, so no case falls through into the next. Several codes
            // share the same text, such as the client-name, write-in-progress and media-not-blank
            // messages of the data, track-at-once and raw writers. The message alone therefore
            // does not tell which writer or which code produced it. Keep the numeric code
            // alongside the text wherever that difference matters.
            switch (errorCode)
            {
                // These three are success codes, with the high bit clear. The call went through,
                // but the drive either changed the requested speed or rotation, or returned sense
                // data. They map to text like the failures do, so a caller that formats every
                // nonzero code still gets a message for them.
                case ErrorCode.S_IMAPI_ROTATIONADJUSTED:
                    return "The requested rotation type was not supported by the drive and the rotation type was adjusted.";
                case ErrorCode.S_IMAPI_BOTHADJUSTED:
                    return "The requested write speed and rotation type were not supported by the drive and they were both adjusted.";
                case ErrorCode.S_IMAPI_COMMAND_HAS_SENSE_DATA:
                    return "The device accepted the command, but returned sense data, indicating an error.";

                // Raw Image errors

                case ErrorCode.E_IMAPI_RAW_IMAGE_IS_READ_ONLY:
                    return "The image has become read-only due to a call to IRawCDImageCreator::CreateResultImage. As a result the object can no longer be modified.";
                case ErrorCode.E_IMAPI_RAW_IMAGE_TOO_MANY_TRACKS:
                    return "No more tracks may be added. CD media is restricted to a range of 1-99 tracks.";
                case ErrorCode.E_IMAPI_RAW_IMAGE_NO_TRACKS:
                    return "Tracks must be added to the image before using this function.";
                case ErrorCode.E_IMAPI_RAW_IMAGE_SECTOR_TYPE_NOT_SUPPORTED:
                    return "The requested sector type is not supported.";
                case ErrorCode.E_IMAPI_RAW_IMAGE_TRACKS_ALREADY_ADDED:
                    return "Tracks may not be added to the image prior to the use of this function.";
                case ErrorCode.E_IMAPI_RAW_IMAGE_INSUFFICIENT_SPACE:
                    return "Adding this track would exceed the limitations of the start of the leadout.";
                case ErrorCode.E_IMAPI_RAW_IMAGE_TOO_MANY_TRACK_INDEXES:
                    return "Adding this track would exceed the 99 index limit.";
                case ErrorCode.E_IMAPI_RAW_IMAGE_TRACK_INDEX_NOT_FOUND:
                    return "The specified LBA offset is not in the list of track indexes.";
                case ErrorCode.E_IMAPI_RAW_IMAGE_TRACK_INDEX_ALREADY_EXISTS:
                    return "The specified LBA offset is already in the list of track indexes.";
                case ErrorCode.E_IMAPI_RAW_IMAGE_TRACK_INDEX_OFFSET_ZERO_CANNOT_BE_CLEARED:
                    return "Index 1 (LBA offset zero) cannot be cleared.";
                case ErrorCode.E_IMAPI_RAW_IMAGE_TRACK_TOO_CLOSE_TO_OTHER_INDEX:
                    return "Each index must have a minimum size of ten sectors.";

                case ErrorCode.E_IMAPI_RECORDER_NO_SUCH_MODE_PAGE:
                    return "The device reported that the requested mode page (and type) is not present.";
                case ErrorCode.E_IMAPI_RECORDER_MEDIA_NO_MEDIA:
                    return "There is no media in the device.";
                case ErrorCode.E_IMAPI_RECORDER_MEDIA_INCOMPATIBLE:
                    return "The media is not compatible or of unknown physical format.";
                case ErrorCode.E_IMAPI_RECORDER_MEDIA_UPSIDE_DOWN:
                    return "The media is inserted upside down.";
                case ErrorCode.E_IMAPI_RECORDER_MEDIA_BECOMING_READY:
                    return "The drive reported that it is in the process of becoming ready. Please try the request again later.";
                case ErrorCode.E_IMAPI_RECORDER_MEDIA_FORMAT_IN_PROGRESS:
                    return "The media is currently being formatted. Please wait for the format to complete before attempting to use the media.";
                case ErrorCode.E_IMAPI_RECORDER_MEDIA_BUSY:
                    return "The drive reported that it is performing a long-running operation, such as finishing a write. The drive may be unusable for a long period of time.";
                case ErrorCode.E_IMAPI_RECORDER_INVALID_MODE_PARAMETERS:
                    return "The drive reported that the combination of parameters provided in the mode page for a MODE SELECT command were not supported.";
                case ErrorCode.E_IMAPI_RECORDER_MEDIA_WRITE_PROTECTED:
                    return "The drive reported that the media is write protected.";
                case ErrorCode.E_IMAPI_RECORDER_NO_SUCH_FEATURE:
                    return "The feature page requested is not supported by the device.";
                case ErrorCode.E_IMAPI_RECORDER_FEATURE_IS_NOT_CURRENT:
                    return "The feature page requested is supported, but is not marked as current.";
                case ErrorCode.E_IMAPI_RECORDER_GET_CONFIGURATION_NOT_SUPPORTED:
                    return "The drive does not support the GET CONFIGURATION command.";
                case ErrorCode.E_IMAPI_RECORDER_COMMAND_TIMEOUT:
                    return "The device failed to accept the command within the timeout period. This may be caused by the device having entered an inconsistent state, or the timeout value for the command may need to be increased.";
                case ErrorCode.E_IMAPI_RECORDER_DVD_STRUCTURE_NOT_PRESENT:
                    return "The device failed to accept the command within the timeout period. This may be caused by the device having entered an inconsistent state, or the timeout value for the command may need to be increased.";
                case ErrorCode.E_IMAPI_RECORDER_MEDIA_SPEED_MISMATCH:
                    return "The media's speed is incompatible with the device. This may be caused by using higher or lower speed media than the range of speeds supported by the device.";
                case ErrorCode.E_IMAPI_RECORDER_LOCKED:
                    return "The device associated with this recorder during the last operation has been exclusively locked, causing this operation to failed.";
                case ErrorCode.E_IMAPI_RECORDER_CLIENT_NAME_IS_NOT_VALID:
                    return "The client name is not valid.";

                // These three codes sit outside the 0xC0AA0201 to 0xC0AA0211 run above: one at
                // 0xC0AA02FF and two at 0xC0AA030x. Matching never relies on ranges, so each needs
                // its own case.
                case ErrorCode.E_IMAPI_RECORDER_INVALID_RESPONSE_FROM_DEVICE:
                    return "The device reported unexpected or invalid data for a command.";
                case ErrorCode.E_IMAPI_LOSS_OF_STREAMING:
                    return "The write failed because the drive did not receive data quickly enough to continue writing. Moving the source data to the local computer, reducing the write speed, or enabling a 'buffer underrun free' setting may resolve this issue.";
                case ErrorCode.E_IMAPI_UNEXPECTED_RESPONSE_FROM_DEVICE:
                    return "The write failed because the drive returned error information that could not be recovered from.";


                //
                // DataWriter errors.
                //

                case ErrorCode.E_IMAPI_DF2DATA_WRITE_IN_PROGRESS:
                    return "There is currently a write operation in progress.";
                case ErrorCode.E_IMAPI_DF2DATA_WRITE_NOT_IN_PROGRESS:
                    return "There is no write operation currently in progress.";
                case ErrorCode.E_IMAPI_DF2DATA_INVALID_MEDIA_STATE:
                    return "The requested operation is only valid with supported media.";
                case ErrorCode.E_IMAPI_DF2DATA_STREAM_NOT_SUPPORTED:
                    return "The provided stream to write is not supported.";
                case ErrorCode.E_IMAPI_DF2DATA_STREAM_TOO_LARGE_FOR_CURRENT_MEDIA:
                    return "The provided stream to write is too large for the currently inserted media.";
                case ErrorCode.E_IMAPI_DF2DATA_MEDIA_NOT_BLANK:
                    return "Overwriting non-blank media is not allowed without the ForceOverwrite property set to VARIANT_TRUE.";
                case ErrorCode.E_IMAPI_DF2DATA_MEDIA_IS_NOT_SUPPORTED:
                    return "The current media type is unsupported.";
                case ErrorCode.E_IMAPI_DF2DATA_RECORDER_NOT_SUPPORTED:
                    return "This device does not support the operations required by this disc format.";
                case ErrorCode.E_IMAPI_DF2DATA_CLIENT_NAME_IS_NOT_VALID:
                    return "The client name is not valid.";

                //
                // TaoTrackAtOnce errors
                //
                case ErrorCode.E_IMAPI_DF2TAO_WRITE_IN_PROGRESS:
                    return "There is currently a write operation in progress.";
                case ErrorCode.E_IMAPI_DF2TAO_WRITE_NOT_IN_PROGRESS:
                    return "There is no write operation currently in progress.";
                case ErrorCode.E_IMAPI_DF2TAO_MEDIA_IS_NOT_PREPARED:
                    return "The requested operation is only valid when media has been 'prepared'.";
                case ErrorCode.E_IMAPI_DF2TAO_MEDIA_IS_PREPARED:
                    return "The requested operation is not valid when media has been 'prepared' but not released.";
                case ErrorCode.E_IMAPI_DF2TAO_PROPERTY_FOR_BLANK_MEDIA_ONLY:
                    return "The property cannot be changed once the media has been written to.";
                case ErrorCode.E_IMAPI_DF2TAO_TABLE_OF_CONTENTS_EMPTY_DISC:
                    return "The table of contents cannot be retrieved from an empty disc.";
                case ErrorCode.E_IMAPI_DF2TAO_MEDIA_IS_NOT_BLANK:
                    return "Only blank CD-R/RW media is supported.";
                case ErrorCode.E_IMAPI_DF2TAO_MEDIA_IS_NOT_SUPPORTED:
                    return "Only blank CD-R/RW media is supported.";
                case ErrorCode.E_IMAPI_DF2TAO_TRACK_LIMIT_REACHED:
                    return "CD-R and CD-RW media support a maximum of 99 audio tracks.";
                case ErrorCode.E_IMAPI_DF2TAO_NOT_ENOUGH_SPACE:
                    return "There is not enough space left on the media to add the provided audio track.";
                case ErrorCode.E_IMAPI_DF2TAO_NO_RECORDER_SPECIFIED:
                    return "You cannot prepare the media until you choose a recorder to use.";
                case ErrorCode.E_IMAPI_DF2TAO_INVALID_ISRC:
                    return "The ISRC provided is not valid.";
                case ErrorCode.E_IMAPI_DF2TAO_INVALID_MCN:
                    return "The Media Catalog Number provided is not valid.";
                case ErrorCode.E_IMAPI_DF2TAO_STREAM_NOT_SUPPORTED:
                    return "The provided audio stream is not valid.";
                case ErrorCode.E_IMAPI_DF2TAO_RECORDER_NOT_SUPPORTED:
                    return "This device does not support the operations required by this disc format.";
                case ErrorCode.E_IMAPI_DF2TAO_CLIENT_NAME_IS_NOT_VALID:
                    return "The client name is not valid.";

                //
                // RawDataWriter errors
                //

                case ErrorCode.E_IMAPI_DF2RAW_WRITE_IN_PROGRESS:
                    return "There is currently a write operation in progress.";
                case ErrorCode.E_IMAPI_DF2RAW_WRITE_NOT_IN_PROGRESS:
                    return "There is no write operation currently in progress.";
                case ErrorCode.E_IMAPI_DF2RAW_MEDIA_IS_NOT_PREPARED:
                    return "The requested operation is only valid when media has been 'prepared'.";
                case ErrorCode.E_IMAPI_DF2RAW_MEDIA_IS_PREPARED:
                    return "The requested operation is not valid when media has been 'prepared' but not released.";
                case ErrorCode.E_IMAPI_DF2RAW_CLIENT_NAME_IS_NOT_VALID:
                    return "The client name is not valid.";
                case ErrorCode.E_IMAPI_DF2RAW_MEDIA_IS_NOT_BLANK:
                    return "Only blank CD-R/RW media is supported.";
                case ErrorCode.E_IMAPI_DF2RAW_MEDIA_IS_NOT_SUPPORTED:
                    return "Only blank CD-R/RW media is supported.";
                case ErrorCode.E_IMAPI_DF2RAW_NOT_ENOUGH_SPACE:
                    return "There is not enough space on the media to add the provided session.";
                case ErrorCode.E_IMAPI_DF2RAW_NO_RECORDER_SPECIFIED:
                    return "You cannot prepare the media until you choose a recorder to use.";
                case ErrorCode.E_IMAPI_DF2RAW_STREAM_NOT_SUPPORTED:
                    return "The provided audio stream is not valid.";
                case ErrorCode.E_IMAPI_DF2RAW_DATA_BLOCK_TYPE_NOT_SUPPORTED:
                    return "The requested data block type is not supported by the current device.";
                case ErrorCode.E_IMAPI_DF2RAW_STREAM_LEADIN_TOO_SHORT:
                    return "The stream does not contain a sufficient number of sectors in the leadin for the current media.";
                case ErrorCode.E_IMAPI_DF2RAW_RECORDER_NOT_SUPPORTED:
                    return "This device does not support the operations required by this disc format.";

                //
                // Erase errors
                //

                case ErrorCode.E_IMAPI_ERASE_RECORDER_IN_USE:
                    return "The format is currently using the disc recorder for an erase operation. Please wait for the erase to complete before attempting to set or clear the current disc recorder.";
                case ErrorCode.E_IMAPI_ERASE_ONLY_ONE_RECORDER_SUPPORTED:
                    return "The erase format only supports one recorder. You must clear the current recorder before setting a new one.";
                case ErrorCode.E_IMAPI_ERASE_DISC_INFORMATION_TOO_SMALL:
                    return "The drive did not report sufficient data for a READ DISC INFORMATION command. The drive may not be supported, or the media may not be correct.";
                case ErrorCode.E_IMAPI_ERASE_MODE_PAGE_2A_TOO_SMALL:
                    return "The drive did not report sufficient data for a MODE SENSE (page 0x2A) command. The drive may not be supported, or the media may not be correct.";
                case ErrorCode.E_IMAPI_ERASE_MEDIA_IS_NOT_ERASABLE:
                    return "The drive reported that the media is not erasable.";
                case ErrorCode.E_IMAPI_ERASE_DRIVE_FAILED_ERASE_COMMAND:
                    return "The drive failed the erase command.";
                case ErrorCode.E_IMAPI_ERASE_TOOK_LONGER_THAN_ONE_HOUR:
                    // The returned text contains a CRLF followed by the indentation spaces inside
                    // the literal, so it shows as two lines with a leading gap on the second.
                    return "The drive did not complete the erase in one hour. The drive may require a power cycle, media removal, or other manual intervention to resume proper operation.\r\n                Note  Currently, this value will also be returned if an attempt to perform an erase on CD-RW or DVD-RW media via the IDiscFormat2Erase interface fails as a result of the media being bad.";
                case ErrorCode.E_IMAPI_ERASE_UNEXPECTED_DRIVE_RESPONSE_DURING_ERASE:
                    return "The drive returned an unexpected error during the erase. The media may be unusable, the erase may be complete, or the drive may still be in the process of erasing the disc.";
                case ErrorCode.E_IMAPI_ERASE_DRIVE_FAILED_SPINUP_COMMAND:
                    return "The drive returned an error for a START UNIT (spinup) command. Manual intervention may be required.";
                // The last three erase codes are 0xC0AA09xx, while the earlier ones are
                // 0x80AA09xx. Both have the high bit set, so all of them are failures, and
                // matching is by exact value only.
                case ErrorCode.E_IMAPI_ERASE_MEDIA_IS_NOT_SUPPORTED:
                    return "The current media type is unsupported.";
                case ErrorCode.E_IMAPI_ERASE_RECORDER_NOT_SUPPORTED:
                    return "This device does not support the operations required by this disc format.";
                case ErrorCode.E_IMAPI_ERASE_CLIENT_NAME_IS_NOT_VALID:
                    return "The client name is not valid.";
                // From here on most texts are FormatMessage-style templates with inserts such as
                // %1!ls! or %2!I64d!. They are returned exactly as written. Nothing in this class
                // fills in the inserts, so a caller that shows the text as it is displays the
                // markers literally.
                case ErrorCode.IMAPI_E_FSI_INTERNAL_ERROR:
                    return "Internal error occurred: %1!ls!.";
                case ErrorCode.IMAPI_E_INVALID_PARAM:
                    return "The value specified for parameter '%1!ls!' is not valid.";
                case ErrorCode.IMAPI_E_READONLY:
                    return "FileSystemImage object is in read only mode.";
                case ErrorCode.IMAPI_E_NO_OUTPUT:
                    return "No output file system specified.";
                case ErrorCode.IMAPI_E_INVALID_VOLUME_NAME:
                    return "The specified Volume Identifier is either too long or contains one or more invalid characters.";
                case ErrorCode.IMAPI_E_INVALID_DATE:
                    return "Invalid file dates. %1!ls! time is earlier than %2!ls! time.";
                case ErrorCode.IMAPI_E_FILE_SYSTEM_NOT_EMPTY:
                    return "The file system must be empty for this function.";
                case ErrorCode.IMAPI_E_NOT_FILE:
                    return "Specified path '%1!ls!' does not identify a file.";
                case ErrorCode.IMAPI_E_NOT_DIR:
                    return "Specified path '%1!ls!' does not identify a directory.";
                case ErrorCode.IMAPI_E_DIR_NOT_EMPTY:
                    return "The directory '%1!s!' is not empty.";
                case ErrorCode.IMAPI_E_NOT_IN_FILE_SYSTEM:
                    return "ls!' is not part of the file system. It must be added to complete this operation.";
                case ErrorCode.IMAPI_E_INVALID_PATH:
                    return "Path '%1!s!' is badly formed or contains invalid characters.";
                case ErrorCode.IMAPI_E_RESTRICTED_NAME_VIOLATION:
                    return "The name '%1!ls!' specified is not legal: Name of file or directory object created while the UseRestrictedCharacterSet property is set may only contain ANSI characters.";
                case ErrorCode.IMAPI_E_DUP_NAME:
                    return "ls!' name already exists.";
                case ErrorCode.IMAPI_E_NO_UNIQUE_NAME:
                    return "Attempt to add '%1!ls!' failed: cannot create a file-system-specific unique name for the %2!ls! file system.";
                case ErrorCode.IMAPI_E_ITEM_NOT_FOUND:
                    return "Cannot find item '%1!ls!' in FileSystemImage hierarchy.";
                case ErrorCode.IMAPI_E_FILE_NOT_FOUND:
                    return "The file '%1!s!' not found in FileSystemImage hierarchy.";
                case ErrorCode.IMAPI_E_DIR_NOT_FOUND:
                    return "The directory '%1!s!' not found in FileSystemImage hierarchy.";
                case ErrorCode.IMAPI_E_IMAGE_SIZE_LIMIT:
                    return "Adding '%1!ls!' would result in a result image having a size larger than the current configured limit.";
                case ErrorCode.IMAPI_E_IMAGE_TOO_BIG:
                    return "Value specified for FreeMediaBlocks property is too small for estimated image size based on current data.";
                case ErrorCode.IMAPI_E_IMAGEMANAGER_IMAGE_NOT_ALIGNED:
                    return "The image is not aligned on a 2kb sector boundary.";
                case ErrorCode.IMAPI_E_IMAGEMANAGER_NO_VALID_VD_FOUND:
                    return "The image does not contain a valid volume descriptor.";
                case ErrorCode.IMAPI_E_IMAGEMANAGER_NO_IMAGE:
                    return "The image has not been set using the IIsoImageManager::SetPath or IIsoImageManager::SetStream methods prior to calling the IIsoImageManager::IsValid method.";
                case ErrorCode.IMAPI_E_IMAGEMANAGER_IMAGE_TOO_BIG:
                    return "The provided image is too large to be validated as the size exceeds MAXLONG.";
                case ErrorCode.IMAPI_E_DATA_STREAM_INCONSISTENCY:
                    return "Data stream supplied for file '%1!ls!' is inconsistent: expected %2!I64d! bytes, found %3!I64d!.";
                case ErrorCode.IMAPI_E_DATA_STREAM_READ_FAILURE:
                    return "Cannot read data from stream supplied for file '%1!ls!'.";
                case ErrorCode.IMAPI_E_DATA_STREAM_CREATE_FAILURE:
                    return "The following error was encountered when trying to create data stream for file '%1!ls!':";
                case ErrorCode.IMAPI_E_TOO_MANY_DIRS:
                    return "This file system image has too many directories for the %1!ls! file system.";
                case ErrorCode.IMAPI_E_ISO9660_LEVELS:
                    return "ISO9660 is limited to 8 levels of directories.";
                case ErrorCode.IMAPI_E_DATA_TOO_BIG:
                    return "Data file is too large for '%1!ls!' file system.";
                case ErrorCode.IMAPI_E_STASHFILE_OPEN_FAILURE:
                    return "Cannot initialize %1!ls! stash file.";
                case ErrorCode.IMAPI_E_STASHFILE_SEEK_FAILURE:
                    return "Error seeking in '%1!ls!' stash file.";
                case ErrorCode.IMAPI_E_STASHFILE_WRITE_FAILURE:
                    return "Error encountered writing to '%1!ls!' stash file.";
                case ErrorCode.IMAPI_E_STASHFILE_READ_FAILURE:
                    return "Error encountered reading from '%1!ls!' stash file.";
                case ErrorCode.IMAPI_E_INVALID_WORKING_DIRECTORY:
                    return "The working directory '%1!ls!' is not valid.";
                case ErrorCode.IMAPI_E_WORKING_DIRECTORY_SPACE:
                    return "Cannot set working directory to '%1!ls!'. Space available is %2!I64d! bytes, approximately %3!I64d! bytes required.";
                case ErrorCode.IMAPI_E_STASHFILE_MOVE:
                    return "Attempt to move the data stash file to directory '%1!ls!' was not successful.";
                case ErrorCode.IMAPI_E_BOOT_IMAGE_DATA:
                    return "The boot object could not be added to the image.";
                case ErrorCode.IMAPI_E_BOOT_OBJECT_CONFLICT:
                    return "A boot object can only be included in an initial disc image.";
                case ErrorCode.IMAPI_E_BOOT_EMULATION_IMAGE_SIZE_MISMATCH:
                    return "The emulation type requested does not match the boot image size.";
                case ErrorCode.IMAPI_E_EMPTY_DISC:
                    return "Optical media is empty.";
                case ErrorCode.IMAPI_E_NO_SUPPORTED_FILE_SYSTEM:
                    return "The specified disc does not contain one of the supported file systems.";
                case ErrorCode.IMAPI_E_FILE_SYSTEM_NOT_FOUND:
                    return "The specified disc does not contain a '%1!ls!' file system.";
                case ErrorCode.IMAPI_E_FILE_SYSTEM_READ_CONSISTENCY_ERROR:
                    return "Consistency error encountered while importing the '%1!ls!' file system.";
                case ErrorCode.IMAPI_E_FILE_SYSTEM_FEATURE_NOT_SUPPORTED:
                    return "The '%1!ls!'file system on the selected disc contains a feature not supported for import: %2!ls!.";
                case ErrorCode.IMAPI_E_IMPORT_TYPE_COLLISION_FILE_EXISTS_AS_DIRECTORY:
                    return "Could not import %2!ls! file system from disc. The file '%1!ls!' already exists within the image hierarchy as a directory.";
                case ErrorCode.IMAPI_E_IMPORT_SEEK_FAILURE:
                    return "Cannot seek to block %1!I64d! on source disc.";
                case ErrorCode.IMAPI_E_IMPORT_READ_FAILURE:
                    return "Import from previous session failed due to an error reading a block on the media (most likely block %1!u!).";
                case ErrorCode.IMAPI_E_DISC_MISMATCH:
                    return "Current disc is not the same one from which file system was imported.";
                case ErrorCode.IMAPI_E_IMPORT_MEDIA_NOT_ALLOWED:
                    return "IMAPI does not allow multi-session with the current media type.";
                case ErrorCode.IMAPI_E_UDF_NOT_WRITE_COMPATIBLE:
                    return "IMAPI cannot do multi-session with the current media because it does not support a compatible UDF revision for write.";
                case ErrorCode.IMAPI_E_INCOMPATIBLE_MULTISESSION_TYPE:
                    return "IMAPI does not support the multisession type requested.";
                case ErrorCode.IMAPI_E_NO_COMPATIBLE_MULTISESSION_TYPE:
                    // Like the erase timeout text, this string holds a CRLF and indentation
                    // spaces, so it shows as two lines.
                    return "IMAPI supports none of the multisession type(s) provided on the current media.\r\n                Note  IFileSystemImage::ImportFileSystem method returns this error if there is no media in the recording device.";
                case ErrorCode.IMAPI_E_MULTISESSION_NOT_SET:
                    return "MultisessionInterfaces property must be set prior calling this method.";
                case ErrorCode.IMAPI_E_IMPORT_TYPE_COLLISION_DIRECTORY_EXISTS_AS_FILE:
                    return "Could not import %2!ls! file system from disc. The directory '%1!ls!' already exists within the image hierarchy as a file.";
                // This case is reached by any value that has no case, including undefined values.
                // It also catches enum members declared below that have no case here:
                // E_IMAPI_BURN_VERIFICATION_FAILED, E_IMAPI_REQUEST_CANCELLED,
                // E_IMAPI_RECORDER_REQUIRED, S_IMAPI_WRITE_NOT_IN_PROGRESS and
                // S_IMAPI_SPEED_ADJUSTED. Their summaries never reach the caller, and a member
                // gets its own text only through a case here.
                default:
                    // On an enum, the "X" format pads to the width of the underlying type. A uint
                    // code therefore always prints as eight hex digits: 0x1234 gives "Unknown
                    // error code 0x00001234".
                    return "Unknown error code 0x" + errorCode.ToString("X");
            }
        }

        /// <summary>
        /// The underlying type is uint so that codes with the high bit set, such as 0xC0AA0202, can
        /// be written as plain constants. With an int base they would need unchecked casts. Under
        /// the HRESULT convention a set high bit means failure. So the E_ and IMAPI_E_ members with
        /// that bit set are failures, and the S_ members, whose high bit is clear, report success
        /// with an adjustment or extra data. Lookup goes by value, so the order of declaration has
        /// no effect. Two members may share a value, but the switch cannot then have a case for
        /// both, because duplicate case labels do not compile. The XML summaries here and the
        /// strings in the switch are kept apart, and the two do not always match. Editing one does
        /// not change the other, and only the switch text is ever returned.
        /// </summary>
        public enum ErrorCode : uint
        {
            /// <summary>
            ///  The write process did not verify the disc's contents after writing. The disc may have a corrupt file system on it, or may not have been successfully written.
            /// </summary>
            E_IMAPI_BURN_VERIFICATION_FAILED = 0xC0AA0007,

            /// <summary>
            ///  The requested task was cancelled.
            /// </summary>
            E_IMAPI_REQUEST_CANCELLED = 0xC0AA0002,

            /// <summary>
            /// You cannot create the format until after you have chosen a recorder to use.
            /// </summary>
            E_IMAPI_RECORDER_REQUIRED = 0xC0AA0003,

            /// <summary>
            /// There is no write operation currently in progress.
            /// </summary>
            S_IMAPI_WRITE_NOT_IN_PROGRESS = 0xAA0302,

            /// <summary>
            /// The requested write speed was not supported by the drive and the write speed was adjusted.
            /// </summary>
            S_IMAPI_SPEED_ADJUSTED = 0xAA0004,

            /// <summary>
            /// The requested rotation type was not supported by the drive and the rotation type was adjusted.
            /// </summary>
            S_IMAPI_ROTATIONADJUSTED = 0xAA0005,

            /// <summary>
            /// The requested write speed and rotation type were not supported by the drive and they were both adjusted.
            /// </summary>
            S_IMAPI_BOTHADJUSTED = 0xAA0006,

            /// <summary>
            /// The device accepted the command, but returned sense data, indicating an error.
            /// </summary>
            S_IMAPI_COMMAND_HAS_SENSE_DATA = 0xAA0200,

            /// <summary>
            /// The image has become read-only due to a call to IRawCDImageCreator::CreateResultImage. As a result the object can no longer be modified.
            /// </summary>
            E_IMAPI_RAW_IMAGE_IS_READ_ONLY = 0x80AA0A00,

            /// <summary>
            /// No more tracks may be added. CD media is restricted to a range of 1-99 tracks.
            /// </summary>
            E_IMAPI_RAW_IMAGE_TOO_MANY_TRACKS = 0x80AA0A01,

            /// <summary>
            /// Tracks must be added to the image before using this function.
            /// </summary>
            E_IMAPI_RAW_IMAGE_NO_TRACKS = 0x80AA0A03,

            /// <summary>
            /// The requested sector type is not supported.
            /// </summary>
            E_IMAPI_RAW_IMAGE_SECTOR_TYPE_NOT_SUPPORTED = 0x80AA0A02,

            /// <summary>
            /// Tracks may not be added to the image prior to the use of this function.
            /// </summary>
            E_IMAPI_RAW_IMAGE_TRACKS_ALREADY_ADDED = 0x80AA0A04,

            /// <summary>
            /// Adding this track would exceed the limitations of the start of the leadout.
            /// </summary>
            E_IMAPI_RAW_IMAGE_INSUFFICIENT_SPACE = 0x80AA0A05,

            /// <summary>
            /// Adding this track would exceed the 99 index limit.
            /// </summary>
            E_IMAPI_RAW_IMAGE_TOO_MANY_TRACK_INDEXES = 0x80AA0A06,

            /// <summary>
            /// The specified LBA offset is not in the list of track indexes.
            /// </summary>
            E_IMAPI_RAW_IMAGE_TRACK_INDEX_NOT_FOUND = 0x80AA0A07,

            /// <summary>
            /// The specified LBA offset is already in the list of track indexes.
            /// </summary>
            E_IMAPI_RAW_IMAGE_TRACK_INDEX_ALREADY_EXISTS = 0x80AA0A08,

            /// <summary>
            /// Index 1 (LBA offset zero) cannot be cleared.
            /// </summary>
            E_IMAPI_RAW_IMAGE_TRACK_INDEX_OFFSET_ZERO_CANNOT_BE_CLEARED = 0x80AA0A09,

            /// <summary>
            /// Each index must have a minimum size of ten sectors.
            /// </summary>
            E_IMAPI_RAW_IMAGE_TRACK_TOO_CLOSE_TO_OTHER_INDEX = 0x80AA0A0A,

            /// <summary>
            /// The device reported that the requested mode page (and type) is not present.
            /// </summary>
            E_IMAPI_RECORDER_NO_SUCH_MODE_PAGE = 0xC0AA0201,

            /// <summary>
            /// There is no media in the device.
            /// </summary>
            E_IMAPI_RECORDER_MEDIA_NO_MEDIA = 0xC0AA0202,

            /// <summary>
            /// The media is not compatible or of unknown physical format.
            /// </summary>
            E_IMAPI_RECORDER_MEDIA_INCOMPATIBLE = 0xC0AA0203,

            /// <summary>
            /// The media is inserted upside down.
            /// </summary>
            E_IMAPI_RECORDER_MEDIA_UPSIDE_DOWN = 0xC0AA0204,

            /// <summary>
            /// The drive reported that it is in the process of becoming ready. Please try the request again later.
            /// </summary>
            E_IMAPI_RECORDER_MEDIA_BECOMING_READY = 0xC0AA0205,

            /// <summary>
            /// The media is currently being formatted. Please wait for the format to complete before attempting to use the media.
            /// </summary>
            E_IMAPI_RECORDER_MEDIA_FORMAT_IN_PROGRESS = 0xC0AA0206,

            /// <summary>
            /// The drive reported that it is performing a long-running operation, such as finishing a write. The drive may be unusable for a long period of time.
            /// </summary>
            E_IMAPI_RECORDER_MEDIA_BUSY = 0xC0AA0207,

            /// <summary>
            /// The drive reported that the combination of parameters provided in the mode page for a MODE SELECT command were not supported.
            /// </summary>
            E_IMAPI_RECORDER_INVALID_MODE_PARAMETERS = 0xC0AA0208,

            /// <summary>
            /// The drive reported that the media is write protected.
            /// </summary>
            E_IMAPI_RECORDER_MEDIA_WRITE_PROTECTED = 0xC0AA0209,

            /// <summary>
            /// The feature page requested is not supported by the device.
            /// </summary>
            E_IMAPI_RECORDER_NO_SUCH_FEATURE = 0xC0AA020A,

            /// <summary>
            /// The feature page requested is supported, but is not marked as current.
            /// </summary>
            E_IMAPI_RECORDER_FEATURE_IS_NOT_CURRENT = 0xC0AA020B,

            /// <summary>
            /// The drive does not support the GET CONFIGURATION command.
            /// </summary>
            E_IMAPI_RECORDER_GET_CONFIGURATION_NOT_SUPPORTED = 0xC0AA020C,

            /// <summary>
            /// The device failed to accept the command within the timeout period. This may be caused by the device having entered an inconsistent state, or the timeout value for the command may need to be increased.
            /// </summary>
            E_IMAPI_RECORDER_COMMAND_TIMEOUT = 0xC0AA020D,

            /// <summary>
            /// The device failed to accept the command within the timeout period. This may be caused by the device having entered an inconsistent state, or the timeout value for the command may need to be increased.
            /// </summary>
            E_IMAPI_RECORDER_DVD_STRUCTURE_NOT_PRESENT = 0xC0AA020E,

            /// <summary>
            /// The media's speed is incompatible with the device. This may be caused by using higher or lower speed media than the range of speeds supported by the device.
            /// </summary>
            E_IMAPI_RECORDER_MEDIA_SPEED_MISMATCH = 0xC0AA020F,

            /// <summary>
            /// The device associated with this recorder during the last operation has been exclusively locked, causing this operation to failed.
            /// </summary>
            E_IMAPI_RECORDER_LOCKED = 0xC0AA0210,

            /// <summary>
            /// The client name is not valid.
            /// </summary>
            E_IMAPI_RECORDER_CLIENT_NAME_IS_NOT_VALID = 0xC0AA0211,

            /// <summary>
            /// The device reported unexpected or invalid data for a command.
            /// </summary>
            E_IMAPI_RECORDER_INVALID_RESPONSE_FROM_DEVICE = 0xC0AA02FF,

            /// <summary>
            /// The write failed because the drive did not receive data quickly enough to continue writing. Moving the source data to the local computer, reducing the write speed, or enabling a 'buffer underrun free' setting may resolve this issue.
            /// </summary>
            E_IMAPI_LOSS_OF_STREAMING = 0xC0AA0300,

            /// <summary>
            /// The write failed because the drive returned error information that could not be recovered from.
            /// </summary>
            E_IMAPI_UNEXPECTED_RESPONSE_FROM_DEVICE = 0xC0AA0301,

            /// <summary>
            /// There is currently a write operation in progress.
            /// </summary>
            E_IMAPI_DF2DATA_WRITE_IN_PROGRESS = 0xC0AA0400,

            /// <summary>
            /// There is no write operation currently in progress.
            /// </summary>
            E_IMAPI_DF2DATA_WRITE_NOT_IN_PROGRESS = 0xC0AA0401,

            /// <summary>
            /// The requested operation is only valid with supported media.
            /// </summary>
            E_IMAPI_DF2DATA_INVALID_MEDIA_STATE = 0xC0AA0402,

            /// <summary>
            /// The provided stream to write is not supported.
            /// </summary>
            E_IMAPI_DF2DATA_STREAM_NOT_SUPPORTED = 0xC0AA0403,

            /// <summary>
            /// The provided stream to write is too large for the currently inserted media.
            /// </summary>
            E_IMAPI_DF2DATA_STREAM_TOO_LARGE_FOR_CURRENT_MEDIA = 0xC0AA0404,

            /// <summary>
            /// Overwriting non-blank media is not allowed without the ForceOverwrite property set to VARIANT_TRUE.
            /// </summary>
            E_IMAPI_DF2DATA_MEDIA_NOT_BLANK = 0xC0AA0405,

            /// <summary>
            /// The current media type is unsupported.
            /// </summary>
            E_IMAPI_DF2DATA_MEDIA_IS_NOT_SUPPORTED = 0xC0AA0406,

            /// <summary>
            /// This device does not support the operations required by this disc format.
            /// </summary>
            E_IMAPI_DF2DATA_RECORDER_NOT_SUPPORTED = 0xC0AA0407,

            /// <summary>
            /// The client name is not valid.
            /// </summary>
            E_IMAPI_DF2DATA_CLIENT_NAME_IS_NOT_VALID = 0xC0AA0408,

            /// <summary>
            /// There is currently a write operation in progress.
            /// </summary>
            E_IMAPI_DF2TAO_WRITE_IN_PROGRESS = 0xC0AA0500,

            /// <summary>
            /// There is no write operation currently in progress.
            /// </summary>
            E_IMAPI_DF2TAO_WRITE_NOT_IN_PROGRESS = 0xC0AA0501,

            /// <summary>
            /// The requested operation is only valid when media has been 'prepared'.
            /// </summary>
            E_IMAPI_DF2TAO_MEDIA_IS_NOT_PREPARED = 0xC0AA0502,

            /// <summary>
            /// The requested operation is not valid when media has been 'prepared' but not released.
            /// </summary>
            E_IMAPI_DF2TAO_MEDIA_IS_PREPARED = 0xC0AA0503,

            /// <summary>
            /// The property cannot be changed once the media has been written to.
            /// </summary>
            E_IMAPI_DF2TAO_PROPERTY_FOR_BLANK_MEDIA_ONLY = 0xC0AA0504,

            /// <summary>
            /// The table of contents cannot be retrieved from an empty disc.
            /// </summary>
            E_IMAPI_DF2TAO_TABLE_OF_CONTENTS_EMPTY_DISC = 0xC0AA0505,

            /// <summary>
            /// Only blank CD-R/RW media is supported.
            /// </summary>
            E_IMAPI_DF2TAO_MEDIA_IS_NOT_BLANK = 0xC0AA0506,

            /// <summary>
            /// Only blank CD-R/RW media is supported.
            /// </summary>
            E_IMAPI_DF2TAO_MEDIA_IS_NOT_SUPPORTED = 0xC0AA0507,

            /// <summary>
            /// CD-R and CD-RW media support a maximum of 99 audio tracks.
            /// </summary>
            E_IMAPI_DF2TAO_TRACK_LIMIT_REACHED = 0xC0AA0508,

            /// <summary>
            /// There is not enough space left on the media to add the provided audio track.
            /// </summary>
            E_IMAPI_DF2TAO_NOT_ENOUGH_SPACE = 0xC0AA0509,

            /// <summary>
            /// You cannot prepare the media until you choose a recorder to use.
            /// </summary>
            E_IMAPI_DF2TAO_NO_RECORDER_SPECIFIED = 0xC0AA050A,

            /// <summary>
            /// The ISRC provided is not valid.
            /// </summary>
            E_IMAPI_DF2TAO_INVALID_ISRC = 0xC0AA050B,

            /// <summary>
            /// The Media Catalog Number provided is not valid.
            /// </summary>
            E_IMAPI_DF2TAO_INVALID_MCN = 0xC0AA050C,

            /// <summary>
            /// The provided audio stream is not valid.
            /// </summary>
            E_IMAPI_DF2TAO_STREAM_NOT_SUPPORTED = 0xC0AA050D,

            /// <summary>
            /// This device does not support the operations required by this disc format.
            /// </summary>
            E_IMAPI_DF2TAO_RECORDER_NOT_SUPPORTED = 0xC0AA050E,

            /// <summary>
            /// The client name is not valid.
            /// </summary>
            E_IMAPI_DF2TAO_CLIENT_NAME_IS_NOT_VALID = 0xC0AA050F,

            /// <summary>
            /// There is currently a write operation in progress.
            /// </summary>
            E_IMAPI_DF2RAW_WRITE_IN_PROGRESS = 0xC0AA0600,

            /// <summary>
            /// There is no write operation currently in progress.
            /// </summary>
            E_IMAPI_DF2RAW_WRITE_NOT_IN_PROGRESS = 0xC0AA0601,

            /// <summary>
            /// The requested operation is only valid when media has been 'prepared'.
            /// </summary>
            E_IMAPI_DF2RAW_MEDIA_IS_NOT_PREPARED = 0xC0AA0602,

            /// <summary>
            /// The requested operation is not valid when media has been 'prepared' but not released.
            /// </summary>
            E_IMAPI_DF2RAW_MEDIA_IS_PREPARED = 0xC0AA0603,

            /// <summary>
            /// The client name is not valid.
            /// </summary>
            E_IMAPI_DF2RAW_CLIENT_NAME_IS_NOT_VALID = 0xC0AA0604,

            /// <summary>
            /// Only blank CD-R/RW media is supported.
            /// </summary>
            E_IMAPI_DF2RAW_MEDIA_IS_NOT_BLANK = 0xC0AA0606,

            /// <summary>
            /// Only blank CD-R/RW media is supported.
            /// </summary>
            E_IMAPI_DF2RAW_MEDIA_IS_NOT_SUPPORTED = 0xC0AA0607,

            /// <summary>
            /// There is not enough space on the media to add the provided session.
            /// </summary>
            E_IMAPI_DF2RAW_NOT_ENOUGH_SPACE = 0xC0AA0609,

            /// <summary>
            /// You cannot prepare the media until you choose a recorder to use.
            /// </summary>
            E_IMAPI_DF2RAW_NO_RECORDER_SPECIFIED = 0xC0AA060A,

            /// <summary>
            /// The provided audio stream is not valid.
            /// </summary>
            E_IMAPI_DF2RAW_STREAM_NOT_SUPPORTED = 0xC0AA060D,

            /// <summary>
            /// The requested data block type is not supported by the current device.
            /// </summary>
            E_IMAPI_DF2RAW_DATA_BLOCK_TYPE_NOT_SUPPORTED = 0xC0AA060E,

            /// <summary>
            /// The stream does not contain a sufficient number of sectors in the leadin for the current media.
            /// </summary>
            E_IMAPI_DF2RAW_STREAM_LEADIN_TOO_SHORT = 0xC0AA060F,

            /// <summary>
            /// This device does not support the operations required by this disc format.
            /// </summary>
            E_IMAPI_DF2RAW_RECORDER_NOT_SUPPORTED = 0xC0AA0610,

            /// <summary>
            /// The format is currently using the disc recorder for an erase operation. Please wait for the erase to complete before attempting to set or clear the current disc recorder.
            /// </summary>
            E_IMAPI_ERASE_RECORDER_IN_USE = 0x80AA0900,

            /// <summary>
            /// The erase format only supports one recorder. You must clear the current recorder before setting a new one.
            /// </summary>
            E_IMAPI_ERASE_ONLY_ONE_RECORDER_SUPPORTED = 0x80AA0901,

            /// <summary>
            /// The drive did not report sufficient data for a READ DISC INFORMATION command. The drive may not be supported, or the media may not be correct.
            /// </summary>
            E_IMAPI_ERASE_DISC_INFORMATION_TOO_SMALL = 0x80AA0902,

            /// <summary>
            /// The drive did not report sufficient data for a MODE SENSE (page 0x2A) command. The drive may not be supported, or the media may not be correct.
            /// </summary>
            E_IMAPI_ERASE_MODE_PAGE_2A_TOO_SMALL = 0x80AA0903,

            /// <summary>
            /// The drive reported that the media is not erasable.
            /// </summary>
            E_IMAPI_ERASE_MEDIA_IS_NOT_ERASABLE = 0x80AA0904,

            /// <summary>
            /// The drive failed the erase command.
            /// </summary>
            E_IMAPI_ERASE_DRIVE_FAILED_ERASE_COMMAND = 0x80AA0905,

            /// <summary>
            /// The drive did not complete the erase in one hour. The drive may require a power cycle, media removal, or other manual intervention to resume proper operation.
            /// Note  Currently, this value will also be returned if an attempt to perform an erase on CD-RW or DVD-RW media via the IDiscFormat2Erase interface fails as a result of the media being bad.
            /// </summary>
            E_IMAPI_ERASE_TOOK_LONGER_THAN_ONE_HOUR = 0x80AA0906,

            /// <summary>
            /// The drive returned an unexpected error during the erase. The media may be unusable, the erase may be complete, or the drive may still be in the process of erasing the disc.
            /// </summary>
            E_IMAPI_ERASE_UNEXPECTED_DRIVE_RESPONSE_DURING_ERASE = 0x80AA0907,

            /// <summary>
            /// The drive returned an error for a START UNIT (spinup) command. Manual intervention may be required.
            /// </summary>
            E_IMAPI_ERASE_DRIVE_FAILED_SPINUP_COMMAND = 0x80AA0908,

            /// <summary>
            /// The current media type is unsupported.
            /// </summary>
            E_IMAPI_ERASE_MEDIA_IS_NOT_SUPPORTED = 0xC0AA0909,

            /// <summary>
            /// This device does not support the operations required by this disc format.
            /// </summary>
            E_IMAPI_ERASE_RECORDER_NOT_SUPPORTED = 0xC0AA090A,

            /// <summary>
            /// The client name is not valid.
            /// </summary>
            E_IMAPI_ERASE_CLIENT_NAME_IS_NOT_VALID = 0xC0AA090B,

            /// <summary>Internal error: '%1!ls!'.</summary>
            IMAPI_E_FSI_INTERNAL_ERROR = 0xC0AAB100,
            /// <summary>Parameter '%1!ls!' is not valid.</summary>
            IMAPI_E_INVALID_PARAM = 0xC0AAB101,
            /// <summary>FileSystemImage object is in read only mode.</summary>
            IMAPI_E_READONLY = 0xC0AAB102,
            /// <summary>No output file system specified.</summary>
            IMAPI_E_NO_OUTPUT = 0xC0AAB103,
            /// <summary>Specified volume name is either too long or contains one or more invalid characters.</summary>
            IMAPI_E_INVALID_VOLUME_NAME = 0xC0AAB104,
            /// <summary>Invalid file dates. %1!ls! time is earlier than %2!ls! time.</summary>
            IMAPI_E_INVALID_DATE = 0xC0AAB105,
            /// <summary>The file system must be empty for this function.</summary>
            IMAPI_E_FILE_SYSTEM_NOT_EMPTY = 0xC0AAB106,
            /// <summary>Specified path '%1!ls!' does not identify a file.</summary>
            IMAPI_E_NOT_FILE = 0xC0AAB108,
            /// <summary>Specified path '%1!ls!' does not identify a directory.</summary>
            IMAPI_E_NOT_DIR = 0xC0AAB109,
            /// <summary>Directory '%1!ls!' is not empty.</summary>
            IMAPI_E_DIR_NOT_EMPTY = 0xC0AAB10A,
            /// <summary>Item '%1!ls!' is not part of the file system. It must be added to complete this operation.</summary>
            IMAPI_E_NOT_IN_FILE_SYSTEM = 0xC0AAB10B,
            /// <summary>Path '%1!ls!' is badly formed or contains invalid characters.</summary>
            IMAPI_E_INVALID_PATH = 0xC0AAB110,
            /// <summary>The name '%1!ls!' specified is not legal: Name of file or directory object created while the UseRestrictedCharacterSet property is set may only contain ANSI characters.</summary>
            IMAPI_E_RESTRICTED_NAME_VIOLATION = 0xC0AAB111,
            /// <summary>Name '%1!ls!' is already exists.</summary>
            IMAPI_E_DUP_NAME = 0xC0AAB112,
            /// <summary>Attempt to add '%1!ls!' failed: cannot create a file-system-specific unique name for the %2!ls! file system.</summary>
            IMAPI_E_NO_UNIQUE_NAME = 0xC0AAB113,
            /// <summary>Cannot find item '%1!ls!' in FileSystemImage hierarchy.</summary>
            IMAPI_E_ITEM_NOT_FOUND = 0xC0AAB118,
            /// <summary>Cannot find file '%1!ls!' in FileSystemImage hierarchy.</summary>
            IMAPI_E_FILE_NOT_FOUND = 0xC0AAB119,
            /// <summary>The directory '%1!s!' not found in FileSystemImage hierarchy.</summary>
            IMAPI_E_DIR_NOT_FOUND = 0xC0AAB11A,
            /// <summary>Adding '%1!ls!' would result in a result image having a size larger than the current configured limit.</summary>
            IMAPI_E_IMAGE_SIZE_LIMIT = 0xC0AAB120,
            /// <summary>Value specified for FreeMediaBlocks property is too small for estimated image size based on current data.</summary>
            IMAPI_E_IMAGE_TOO_BIG = 0xC0AAB121,
            /// <summary>The image is not aligned on a 2kb sector boundary.</summary>
            IMAPI_E_IMAGEMANAGER_IMAGE_NOT_ALIGNED = 0xC0AAB200,
            /// <summary>The image does not contain a valid volume descriptor.</summary>
            IMAPI_E_IMAGEMANAGER_NO_VALID_VD_FOUND = 0xC0AAB201,
            /// <summary>The image has not been set using the IIsoImageManager::SetPath or IIsoImageManager::SetStream methods prior to calling the IIsoImageManager::IsValid method.</summary>
            IMAPI_E_IMAGEMANAGER_NO_IMAGE = 0xC0AAB202,
            /// <summary>The provided image is too large to be validated as the size exceeds MAXLONG.</summary>
            IMAPI_E_IMAGEMANAGER_IMAGE_TOO_BIG = 0xC0AAB203,
            /// <summary>Data stream supplied for file '%1!ls!' is inconsistent: expected %2!I64d! bytes, found %3!I64d!.</summary>
            IMAPI_E_DATA_STREAM_INCONSISTENCY = 0xC0AAB128,
            /// <summary>Cannot read data from stream supplied for file '%1!ls!'.</summary>
            IMAPI_E_DATA_STREAM_READ_FAILURE = 0xC0AAB129,
            /// <summary>The following error was encountered when trying to create data stream for file '%1!ls!':</summary>
            IMAPI_E_DATA_STREAM_CREATE_FAILURE = 0xC0AAB12A,
            /// <summary>This file system image has too many directories for the %1!ls! file system.</summary>
            IMAPI_E_TOO_MANY_DIRS = 0xC0AAB130,
            /// <summary>ISO9660 is limited to 8 levels of directories.</summary>
            IMAPI_E_ISO9660_LEVELS = 0xC0AAB131,
            /// <summary>Data file is too large for '%1!ls!' file system.</summary>
            IMAPI_E_DATA_TOO_BIG = 0xC0AAB132,
            /// <summary>Cannot initialize %1!ls! stash file.</summary>
            IMAPI_E_STASHFILE_OPEN_FAILURE = 0xC0AAB138,
            /// <summary>Error seeking in '%1!ls!' stash file.</summary>
            IMAPI_E_STASHFILE_SEEK_FAILURE = 0xC0AAB139,
            /// <summary>Error encountered writing to '%1!ls!' stash file.</summary>
            IMAPI_E_STASHFILE_WRITE_FAILURE = 0xC0AAB13A,
            /// <summary>Error encountered reading from '%1!ls!' stash file.</summary>
            IMAPI_E_STASHFILE_READ_FAILURE = 0xC0AAB13B,
            /// <summary>The working directory '%1!ls!' is not valid.</summary>
            IMAPI_E_INVALID_WORKING_DIRECTORY = 0xC0AAB140,
            /// <summary>Cannot set working directory to '%1!ls!'. Space available is %2!I64d! bytes, approximately %3!I64d! bytes required.</summary>
            IMAPI_E_WORKING_DIRECTORY_SPACE = 0xC0AAB141,
            /// <summary>Attempt to move the data stash file to directory '%1!ls!' was not successful.</summary>
            IMAPI_E_STASHFILE_MOVE = 0xC0AAB142,
            /// <summary>The El Torito Boot Image could not be added to the image.</summary>
            IMAPI_E_BOOT_IMAGE_DATA = 0xC0AAB148,
            /// <summary>Boot data can only be applied to the initial image.</summary>
            IMAPI_E_BOOT_OBJECT_CONFLICT = 0xC0AAB149,
            /// <summary>Boot image emulation type mismatch.</summary>
            IMAPI_E_BOOT_EMULATION_IMAGE_SIZE_MISMATCH = 0xC0AAB14A,
            /// <summary>Optical media is empty.</summary>
            IMAPI_E_EMPTY_DISC = 0xC0AAB150,
            /// <summary>The specified disc does not contain one of the supported file systems.</summary>
            IMAPI_E_NO_SUPPORTED_FILE_SYSTEM = 0xC0AAB151,
            /// <summary>The specified disc does not contain a '%1!ls!' file system.</summary>
            IMAPI_E_FILE_SYSTEM_NOT_FOUND = 0xC0AAB152,
            /// <summary>Consistency error encountered while importing the '%1!ls!' file system.</summary>
            IMAPI_E_FILE_SYSTEM_READ_CONSISTENCY_ERROR = 0xC0AAB153,
            /// <summary>The '%1!ls!'file system on the selected disc contains a feature not supported for import: %2!ls!.</summary>
            IMAPI_E_FILE_SYSTEM_FEATURE_NOT_SUPPORTED = 0xC0AAB154,
            /// <summary>The file '%1!ls!' already exists within the image hierarchy as a directory.</summary>
            IMAPI_E_IMPORT_TYPE_COLLISION_FILE_EXISTS_AS_DIRECTORY = 0xC0AAB155,
            /// <summary>Cannot seek to block %1!I64d! on source disc.</summary>
            IMAPI_E_IMPORT_SEEK_FAILURE = 0xC0AAB156,
            /// <summary>Import from previous session failed due to an error reading a block on the media (most likely block %1!u!).</summary>
            IMAPI_E_IMPORT_READ_FAILURE = 0xC0AAB157,
            /// <summary>Current disc is not the same one from which file system was imported.</summary>
            IMAPI_E_DISC_MISMATCH = 0xC0AAB158,
            /// <summary>IMAPI does not allow multi-session with the current media type.</summary>
            IMAPI_E_IMPORT_MEDIA_NOT_ALLOWED = 0xC0AAB159,
            /// <summary>UDF Revision not Write-Compatible.</summary>
            IMAPI_E_UDF_NOT_WRITE_COMPATIBLE = 0xC0AAB15A,
            /// <summary>Incompatible multi-session type.</summary>
            IMAPI_E_INCOMPATIBLE_MULTISESSION_TYPE = 0xC0AAB15B,
            /// <summary>No compatible multi-session type found on disc.
            /// Note  IFileSystemImage::ImportFileSystem method returns this error if there is no media in the recording device.
            /// </summary>
            IMAPI_E_NO_COMPATIBLE_MULTISESSION_TYPE = 0xC0AAB15C,
            /// <summary>MultisessionInterfaces property must be set prior calling this method</summary>
            IMAPI_E_MULTISESSION_NOT_SET = 0xC0AAB15D,
            /// <summary>The directory '%1!ls!' already exists within the image hierarchy as a file.</summary>
            IMAPI_E_IMPORT_TYPE_COLLISION_DIRECTORY_EXISTS_AS_FILE = 0xC0AAB15E,
        }
    }
}
